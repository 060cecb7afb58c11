using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddSchoolTransferRequests : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Lines are dropped first because they presumably reference the requests table;
            // dropping requests first would fail.
            migrationBuilder.DropTable(
                name: "SchoolTransferRequestLines");

            migrationBuilder.DropTable(
                name: "SchoolTransferRequests");
        }
    }
}
