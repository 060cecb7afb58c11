/*
 * Creates the database schema for a status page and removes it again: incidents, components,
 * timestamped updates per incident, and a join table that links incidents to the components they
 * affect. Up creates StatusIncidents and StatusPageComponents first because the other two tables
 * hold foreign keys to them. Down drops the tables in the reverse dependency order. Deleting an
 * incident cascades to its updates and its component links, and deleting a component cascades to
 * its links. Each component keeps a required computed status beside an optional manual override
 * that has its own expiry time.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260914141257_AddStatusPage")]
    public partial class AddStatusPage : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Created first because StatusIncidentUpdates and StatusIncidentComponents both
            // reference its Id. ResolvedAt is nullable, so an incident that is still open has no
            // resolved time. This migration sets no database default for Id, so inserts must
            // supply the Guid.
            migrationBuilder.CreateTable(
                name: "StatusIncidents",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Title = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    Impact = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    StartedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    ResolvedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedByPlatformAdminId = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Only a primary key is declared, so the database does not check
                    // CreatedByPlatformAdminId against any other table.
                    table.PrimaryKey("PK_StatusIncidents", x => x.Id);
                });

            // Has no foreign keys of its own, but must exist before StatusIncidentComponents is
            // created. ComputedStatus is required, while ManualStatusOverride,
            // ManualOverrideExpiresAt and ManualOverrideSetByPlatformAdminId are all nullable, so
            // a row always carries a computed value and may carry an override.
            migrationBuilder.CreateTable(
                name: "StatusPageComponents",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    Description = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    DisplayOrder = table.Column<int>(type: "integer", nullable: false),
                    ComputedStatusKey = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    ComputedStatus = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                    ComputedStatusUpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ManualStatusOverride = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: true),
                    ManualOverrideExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ManualOverrideSetByPlatformAdminId = table.Column<Guid>(type: "uuid", nullable: true),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // The admin id that set the override gets no foreign key, so the database does
                    // not check it.
                    table.PrimaryKey("PK_StatusPageComponents", x => x.Id);
                });

            // Holds the timeline of posts for one incident, with a Body of up to 2000 characters
            // and a Status of its own.
            migrationBuilder.CreateTable(
                name: "StatusIncidentUpdates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    StatusIncidentId = table.Column<Guid>(type: "uuid", nullable: false),
                    Body = table.Column<string>(type: "character varying(2000)", maxLength: 2000, nullable: false),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    PostedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    PostedByPlatformAdminId = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StatusIncidentUpdates", x => x.Id);
                    // Cascade means deleting an incident also deletes all of its updates, so
                    // callers need not remove them first.
                    table.ForeignKey(
                        name: "FK_StatusIncidentUpdates_StatusIncidents_StatusIncidentId",
                        column: x => x.StatusIncidentId,
                        principalTable: "StatusIncidents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Links incidents to components many-to-many, using its own Guid key rather than a
            // composite key of the two ids.
            migrationBuilder.CreateTable(
                name: "StatusIncidentComponents",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    StatusIncidentId = table.Column<Guid>(type: "uuid", nullable: false),
                    StatusPageComponentId = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StatusIncidentComponents", x => x.Id);
                    // Deleting an incident removes its links to components, but the components
                    // themselves stay.
                    table.ForeignKey(
                        name: "FK_StatusIncidentComponents_StatusIncidents_StatusIncidentId",
                        column: x => x.StatusIncidentId,
                        principalTable: "StatusIncidents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a component removes its links, but the incidents they pointed to
                    // stay.
                    table.ForeignKey(
                        name: "FK_StatusIncidentComponents_StatusPageComponents_StatusPageCom~",
                        column: x => x.StatusPageComponentId,
                        principalTable: "StatusPageComponents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The unique pair stops one component from being linked twice to the same incident.
            // Its leading column also serves lookups by StatusIncidentId alone.
            migrationBuilder.CreateIndex(
                name: "IX_StatusIncidentComponents_StatusIncidentId_StatusPageCompone~",
                table: "StatusIncidentComponents",
                columns: new[] { "StatusIncidentId", "StatusPageComponentId" },
                unique: true);

            // Needed separately because the composite index above leads with StatusIncidentId, so
            // it does not serve lookups by component alone.
            migrationBuilder.CreateIndex(
                name: "IX_StatusIncidentComponents_StatusPageComponentId",
                table: "StatusIncidentComponents",
                column: "StatusPageComponentId");

            // Lets one incident's updates be filtered by StatusIncidentId and read in PostedAt
            // order from the index.
            migrationBuilder.CreateIndex(
                name: "IX_StatusIncidentUpdates_StatusIncidentId_PostedAt",
                table: "StatusIncidentUpdates",
                columns: new[] { "StatusIncidentId", "PostedAt" });

            // Supports filtering or sorting incidents by start time.
            migrationBuilder.CreateIndex(
                name: "IX_StatusIncidents_StartedAt",
                table: "StatusIncidents",
                column: "StartedAt");

            // Supports finding incidents by their stored Status string.
            migrationBuilder.CreateIndex(
                name: "IX_StatusIncidents_Status",
                table: "StatusIncidents",
                column: "Status");

            // The column is nullable. In PostgreSQL, NULLs do not clash under a plain unique
            // index, so many components can have no key, while every non-null key must be
            // distinct.
            migrationBuilder.CreateIndex(
                name: "IX_StatusPageComponents_ComputedStatusKey",
                table: "StatusPageComponents",
                column: "ComputedStatusKey",
                unique: true);

            // IsActive comes first, so the index serves a filter on active components that then
            // orders them by DisplayOrder.
            migrationBuilder.CreateIndex(
                name: "IX_StatusPageComponents_IsActive_DisplayOrder",
                table: "StatusPageComponents",
                columns: new[] { "IsActive", "DisplayOrder" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dependent tables are dropped first, because their foreign keys would otherwise block
            // dropping StatusIncidents and StatusPageComponents. Dropping a table also drops its
            // indexes.
            migrationBuilder.DropTable(
                name: "StatusIncidentComponents");

            migrationBuilder.DropTable(
                name: "StatusIncidentUpdates");

            // The principal tables are dropped only after no foreign key points at them.
            migrationBuilder.DropTable(
                name: "StatusPageComponents");

            migrationBuilder.DropTable(
                name: "StatusIncidents");
        }
    }
}
