using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AssessAuditLogAndCodeLogin : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverting drops the table with all its rows, so audit log entries and unused login
            // codes are lost and not restored by reapplying.
            migrationBuilder.DropTable(
                name: "AssessAuditLogs");

            migrationBuilder.DropTable(
                name: "AssessLoginCodes");

            // Dropping the column discards every user's code login setting; reapplying the
            // migration does not bring back the earlier values.
            migrationBuilder.DropColumn(
                name: "CodeLoginEnabled",
                table: "AssessOrgUsers");
        }
    }
}
