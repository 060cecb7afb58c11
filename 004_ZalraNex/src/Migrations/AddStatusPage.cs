using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddStatusPage : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drop order matters: StatusIncidentComponents and StatusIncidentUpdates are dropped
            // before the tables they reference, since PostgreSQL refuses to drop a table still
            // referenced by a foreign key.
            migrationBuilder.DropTable(
                name: "StatusIncidentComponents");

            migrationBuilder.DropTable(
                name: "StatusIncidentUpdates");

            migrationBuilder.DropTable(
                name: "StatusPageComponents");

            // StatusIncidents goes last because the earlier tables link to it.
            migrationBuilder.DropTable(
                name: "StatusIncidents");
        }
    }
}
