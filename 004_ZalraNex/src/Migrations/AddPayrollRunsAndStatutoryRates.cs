using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddPayrollRunsAndStatutoryRates : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // PayslipLines goes first, as it likely references PayrollRuns; dropping PayrollRuns
            // earlier would fail on the foreign key.
            migrationBuilder.DropTable(
                name: "PayslipLines");

            migrationBuilder.DropTable(
                name: "StatutoryRateTables");

            migrationBuilder.DropTable(
                name: "PayrollRuns");
        }
    }
}
