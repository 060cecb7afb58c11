using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddClassReportCardBulkJobs : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rollback drops the table, so all stored bulk job rows are deleted with it.
            migrationBuilder.DropTable(
                name: "ClassReportCardBulkJobs");
        }
    }
}
