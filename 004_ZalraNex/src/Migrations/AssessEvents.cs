using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AssessEvents : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables are dropped in the listed order, so a table with a foreign key to another
            // table must be dropped before the table it references.
            migrationBuilder.DropTable(
                name: "AssessEventCheckIns");

            migrationBuilder.DropTable(
                name: "AssessEventFields");

            migrationBuilder.DropTable(
                name: "AssessEventRegistrationAnswers");

            migrationBuilder.DropTable(
                name: "AssessEventRegistrations");

            migrationBuilder.DropTable(
                name: "AssessEventTicketTypes");

            // The events table is dropped last, after every other table this rollback removes.
            migrationBuilder.DropTable(
                name: "AssessEvents");
        }
    }
}
