#pragma warning disable CS1591

#nullable disable

namespace ZalraNex.Migrations;

using Microsoft.EntityFrameworkCore.Migrations;

/// <inheritdoc />
public partial class AssessPaidSittingsAndWallet : Migration
{
    /// <summary>
    /// Reverts the paid-sittings and wallet schema. Dropping these tables and columns deletes their
    /// rows and values, so running this loses all payment, payout and wallet data.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable(
            name: "AssessPayments");

        migrationBuilder.DropTable(
            name: "AssessPayoutAccounts");

        migrationBuilder.DropTable(
            name: "AssessWalletEntries");

        migrationBuilder.DropTable(
            name: "AssessWithdrawals");

        // The index on PaymentId has to be dropped before the PaymentId column it covers is
        // removed below.
        migrationBuilder.DropIndex(
            name: "IX_AssessCandidates_PaymentId",
            table: "AssessCandidates");

        migrationBuilder.DropColumn(
            name: "PaymentMode",
            table: "AssessSittings");

        migrationBuilder.DropColumn(
            name: "PriceMinor",
            table: "AssessSittings");

        migrationBuilder.DropColumn(
            name: "PaymentsEnabled",
            table: "AssessPlans");

        migrationBuilder.DropColumn(
            name: "PaymentsEnabledOverride",
            table: "AssessOrganizations");

        migrationBuilder.DropColumn(
            name: "PaymentId",
            table: "AssessCandidates");

        migrationBuilder.DropColumn(
            name: "Phone",
            table: "AssessCandidates");

        // AwaitingPayment and AwaitingPaymentSince are removed together, leaving attempts with no
        // record of a pending payment.
        migrationBuilder.DropColumn(
            name: "AwaitingPayment",
            table: "AssessAttempts");

        migrationBuilder.DropColumn(
            name: "AwaitingPaymentSince",
            table: "AssessAttempts");
    }
}
