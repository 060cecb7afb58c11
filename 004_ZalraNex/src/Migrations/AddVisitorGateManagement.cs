using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddVisitorGateManagement : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping deletes every stored visitor log row, and reapplying the migration
            // recreates the table empty.
            migrationBuilder.DropTable(
                name: "VisitorLogEntries");

            // Authorized pickup person rows are likewise lost on rollback.
            migrationBuilder.DropTable(
                name: "AuthorizedPickupPersons");
        }
    }
}
