using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddGesCensusExport : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table deletes every stored census supplement row; the data cannot be
            // recovered by re-running Up.
            migrationBuilder.DropTable(
                name: "SchoolCensusSupplements");

            // Removing the column discards each staff member's recorded highest qualification
            // along with the column itself.
            migrationBuilder.DropColumn(
                name: "HighestQualification",
                table: "Staff");
        }
    }
}
