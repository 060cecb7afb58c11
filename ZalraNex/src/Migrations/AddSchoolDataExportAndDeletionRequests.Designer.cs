using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    public partial class AddSchoolDataExportAndDeletionRequests : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "SchoolDataExportRequests");

            migrationBuilder.DropTable(
                name: "SchoolDeletionCodeRequests");

            migrationBuilder.DropTable(
                name: "SchoolDeletionRequests");
        }
    }
}
