/*
 * Adds storage for audit entries and one-time login codes to a PostgreSQL schema. Up creates the
 * two tables, adds a required boolean column to the existing AssessOrgUsers table, and then
 * indexes the new tables, which must already exist at that point. Down drops both tables and
 * removes the column.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AssessAuditLogAndCodeLogin : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only Id, Outcome, Event, Summary and CreatedAt are required. OrganizationId is
            // nullable, so entries can be written without an organization. Country holds at most 2
            // characters, and IpAddress holds 45, enough for the longest textual IPv6 form.
            migrationBuilder.CreateTable(
                name: "AssessAuditLogs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: true),
                    Outcome = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    Event = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Summary = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: false),
                    ActorEmail = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    ActorName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    Country = table.Column<string>(type: "character varying(2)", maxLength: 2, nullable: true),
                    IpAddress = table.Column<string>(type: "character varying(45)", maxLength: 45, nullable: true),
                    Meta = table.Column<string>(type: "character varying(2000)", maxLength: 2000, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessAuditLogs", x => x.Id);
                });

            // Login codes are stored as a CodeHash of up to 64 characters. Each row belongs to one
            // AssessOrgUserId and carries a required ExpiresAt, an integer FailedAttempts counter
            // and a nullable UsedAt.
            migrationBuilder.CreateTable(
                name: "AssessLoginCodes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    AssessOrgUserId = table.Column<Guid>(type: "uuid", nullable: false),
                    CodeHash = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    FailedAttempts = table.Column<int>(type: "integer", nullable: false),
                    UsedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessLoginCodes", x => x.Id);
                });

            // The default of false is needed because the column is non-nullable. Without it,
            // adding the column to a table that already has rows would fail, and with it every
            // existing user starts with the value false.
            migrationBuilder.AddColumn<bool>(
                name: "CodeLoginEnabled",
                table: "AssessOrgUsers",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Supports lookups of audit entries by actor email. Rows with a null ActorEmail are
            // still indexed.
            migrationBuilder.CreateIndex(
                name: "IX_AssessAuditLogs_ActorEmail",
                table: "AssessAuditLogs",
                column: "ActorEmail");

            migrationBuilder.CreateIndex(
                name: "IX_AssessAuditLogs_CreatedAt",
                table: "AssessAuditLogs",
                column: "CreatedAt");

            // The composite key puts CreatedAt second, so it suits queries that filter on Event
            // and then range over or sort by time.
            migrationBuilder.CreateIndex(
                name: "IX_AssessAuditLogs_Event_CreatedAt",
                table: "AssessAuditLogs",
                columns: new[] { "Event", "CreatedAt" });

            // Same shape as the Event index, for time-ordered queries within one organization.
            migrationBuilder.CreateIndex(
                name: "IX_AssessAuditLogs_OrganizationId_CreatedAt",
                table: "AssessAuditLogs",
                columns: new[] { "OrganizationId", "CreatedAt" });

            // Lets all codes for one user be found without scanning the table.
            migrationBuilder.CreateIndex(
                name: "IX_AssessLoginCodes_AssessOrgUserId",
                table: "AssessLoginCodes",
                column: "AssessOrgUserId");

            // Supports range queries on expiry, for example selecting every code with ExpiresAt
            // earlier than the current time.
            migrationBuilder.CreateIndex(
                name: "IX_AssessLoginCodes_ExpiresAt",
                table: "AssessLoginCodes",
                column: "ExpiresAt");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table also drops its indexes, so Down needs no DropIndex calls.
            migrationBuilder.DropTable(
                name: "AssessAuditLogs");

            migrationBuilder.DropTable(
                name: "AssessLoginCodes");

            // Removes the column and discards the stored values.
            migrationBuilder.DropColumn(
                name: "CodeLoginEnabled",
                table: "AssessOrgUsers");
        }
    }
}
