#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddHubtelLiveDisbursement : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards every row in both tables, and re-applying the migration
            // recreates them empty. The tables are dropped before any column removal, and nothing
            // later in this method refers to them.
            migrationBuilder.DropTable(
                name: "HubtelTransactions");

            migrationBuilder.DropTable(
                name: "PayrollScheduleSettings");

            // The index covers DisbursementClientReference, so it is dropped by name before that
            // column is removed further down.
            migrationBuilder.DropIndex(
                name: "IX_PayslipLines_DisbursementClientReference",
                table: "PayslipLines");

            // This is the only change outside PayslipLines and PayrollRuns. It removes the account
            // number from each school's account row.
            migrationBuilder.DropColumn(
                name: "DisbursementAccountNumber",
                table: "SchoolHubtelAccounts");

            // Each snapshot column holds the payout details captured per line, and those values
            // are lost once the column is dropped.
            migrationBuilder.DropColumn(
                name: "BankAccountNumberSnapshot",
                table: "PayslipLines");

            migrationBuilder.DropColumn(
                name: "BankCodeSnapshot",
                table: "PayslipLines");

            migrationBuilder.DropColumn(
                name: "DisbursementClientReference",
                table: "PayslipLines");

            migrationBuilder.DropColumn(
                name: "DisbursementFailureReason",
                table: "PayslipLines");

            migrationBuilder.DropColumn(
                name: "DisbursementStatus",
                table: "PayslipLines");

            migrationBuilder.DropColumn(
                name: "HubtelTransactionId",
                table: "PayslipLines");

            migrationBuilder.DropColumn(
                name: "MomoNetworkSnapshot",
                table: "PayslipLines");

            migrationBuilder.DropColumn(
                name: "MomoNumberSnapshot",
                table: "PayslipLines");

            migrationBuilder.DropColumn(
                name: "PayoutChannelSnapshot",
                table: "PayslipLines");

            migrationBuilder.DropColumn(
                name: "ResolvedAccountNameSnapshot",
                table: "PayslipLines");

            // These are the auto-disbursement and reminder fields on PayrollRuns. Any values
            // recorded for existing runs are dropped with them.
            migrationBuilder.DropColumn(
                name: "AutoDisburseSkipped",
                table: "PayrollRuns");

            migrationBuilder.DropColumn(
                name: "LastReminderSentAt",
                table: "PayrollRuns");
        }
    }
}
