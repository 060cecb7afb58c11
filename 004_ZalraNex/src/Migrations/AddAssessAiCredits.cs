using Microsoft.EntityFrameworkCore.Migrations;

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddAssessAiCredits : Migration
    {
        /// <summary>
        /// Reverses the AI credit schema: drops both AI tables, then the AI columns on invoices,
        /// plans and organizations. Every value stored in them is discarded.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Packs are dropped before the Invoices.AssessAiPackId column, so any key between them
            // goes with the table first.
            migrationBuilder.DropTable(
                name: "AssessAiPacks");

            migrationBuilder.DropTable(
                name: "AssessAiUsages");

            migrationBuilder.DropColumn(
                name: "AssessAiCredits",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "AssessAiPackId",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "AiEnabled",
                table: "AssessPlans");

            migrationBuilder.DropColumn(
                name: "AiCreditBalance",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "AiEnabledOverride",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "AiMonthlyCreditsOverride",
                table: "AssessOrganizations");
        }
    }
}
