/*
 * Up creates three PostgreSQL tables: sittings, which belong to an organization and point at a
 * paper, and two child tables of candidates and custom fields that hang off a sitting. It then
 * adds the indexes that enforce per-sitting and per-organization uniqueness. The order matters in
 * both directions. Sittings must exist before the child tables whose foreign keys reference it,
 * and Down drops the children first so that no foreign key still points at AssessSittings when
 * that table is removed.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261007213238_AddAssessSittings")]
    public partial class AddAssessSittings : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Status and ResultsVisibility are stored as text of at most 20 characters rather than
            // integers. OpensAt, ClosesAt, DurationMinutes, SharedCode, CreatedByUserId and
            // UpdatedAt are the only nullable columns, so every other setting must be supplied on
            // insert.
            migrationBuilder.CreateTable(
                name: "AssessSittings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                    PaperId = table.Column<Guid>(type: "uuid", nullable: false),
                    Title = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    Slug = table.Column<string>(type: "character varying(63)", maxLength: 63, nullable: false),
                    ShortId = table.Column<string>(type: "character varying(8)", maxLength: 8, nullable: false),
                    UseShortLink = table.Column<bool>(type: "boolean", nullable: false),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    OpensAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ClosesAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    DurationMinutes = table.Column<int>(type: "integer", nullable: true),
                    SharedCode = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: true),
                    CollectName = table.Column<bool>(type: "boolean", nullable: false),
                    NameRequired = table.Column<bool>(type: "boolean", nullable: false),
                    ResultsVisibility = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    CollectEmail = table.Column<bool>(type: "boolean", nullable: false),
                    EmailRequired = table.Column<bool>(type: "boolean", nullable: false),
                    ShuffleQuestions = table.Column<bool>(type: "boolean", nullable: false),
                    ShuffleOptions = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedByUserId = table.Column<Guid>(type: "uuid", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessSittings", x => x.Id);
                    // Cascade means deleting an organization deletes its sittings, and through the
                    // child tables' own cascades, their candidates and fields too.
                    table.ForeignKey(
                        name: "FK_AssessSittings_AssessOrganizations_OrganizationId",
                        column: x => x.OrganizationId,
                        principalTable: "AssessOrganizations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict blocks deleting a paper while any sitting still references it, so a
                    // paper must be detached or its sittings removed first.
                    table.ForeignKey(
                        name: "FK_AssessSittings_AssessPapers_PaperId",
                        column: x => x.PaperId,
                        principalTable: "AssessPapers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each candidate row is tied to exactly one sitting. Name and Email are nullable, so a
            // candidate can exist with only a seat code.
            migrationBuilder.CreateTable(
                name: "AssessCandidates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SittingId = table.Column<Guid>(type: "uuid", nullable: false),
                    SeatCode = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                    Name = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    Email = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessCandidates", x => x.Id);
                    // Cascade here removes a sitting's candidates when the sitting is deleted,
                    // including when that deletion itself cascades from an organization.
                    table.ForeignKey(
                        name: "FK_AssessCandidates_AssessSittings_SittingId",
                        column: x => x.SittingId,
                        principalTable: "AssessSittings",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Holds the extra fields configured for a sitting, ordered by SortOrder.
            migrationBuilder.CreateTable(
                name: "AssessSittingFields",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SittingId = table.Column<Guid>(type: "uuid", nullable: false),
                    SortOrder = table.Column<int>(type: "integer", nullable: false),
                    Label = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    Type = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    IsRequired = table.Column<bool>(type: "boolean", nullable: false),
                    Options = table.Column<string[]>(type: "text[]", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessSittingFields", x => x.Id);
                    // Cascade removes a sitting's custom fields together with the sitting.
                    table.ForeignKey(
                        name: "FK_AssessSittingFields_AssessSittings_SittingId",
                        column: x => x.SittingId,
                        principalTable: "AssessSittings",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Seat codes are unique only within one sitting: two sittings may both have seat code
            // "A1", but one sitting cannot have it twice. Because SittingId leads this index, it
            // also serves lookups along the candidate-to-sitting foreign key.
            migrationBuilder.CreateIndex(
                name: "IX_AssessCandidates_SittingId_SeatCode",
                table: "AssessCandidates",
                columns: new[] { "SittingId", "SeatCode" },
                unique: true);

            // This index is not unique, so two fields in the same sitting may share a SortOrder
            // value. It supports reading a sitting's fields in order.
            migrationBuilder.CreateIndex(
                name: "IX_AssessSittingFields_SittingId_SortOrder",
                table: "AssessSittingFields",
                columns: new[] { "SittingId", "SortOrder" });

            migrationBuilder.CreateIndex(
                name: "IX_AssessSittings_OrganizationId",
                table: "AssessSittings",
                column: "OrganizationId");

            // A slug must be unique within an organization, so two organizations can each have a
            // sitting with slug "midterm". Rows whose Slug is empty are left out of the index by
            // the filter, so any number of sittings may have no slug.
            migrationBuilder.CreateIndex(
                name: "IX_AssessSittings_OrganizationId_Slug",
                table: "AssessSittings",
                columns: new[] { "OrganizationId", "Slug" },
                unique: true,
                filter: "\"Slug\" <> ''");

            // Supports the Restrict check on paper deletion and lookups of the sittings that use a
            // given paper.
            migrationBuilder.CreateIndex(
                name: "IX_AssessSittings_PaperId",
                table: "AssessSittings",
                column: "PaperId");

            // ShortId is unique across all organizations, unlike Slug. The same filter excludes
            // empty values, so sittings without a short id never collide.
            migrationBuilder.CreateIndex(
                name: "IX_AssessSittings_ShortId",
                table: "AssessSittings",
                column: "ShortId",
                unique: true,
                filter: "\"ShortId\" <> ''");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table in PostgreSQL also drops its indexes and foreign keys, so Down
            // needs no separate DropIndex or DropForeignKey calls.
            migrationBuilder.DropTable(
                name: "AssessCandidates");

            migrationBuilder.DropTable(
                name: "AssessSittingFields");

            // AssessSittings is dropped last because both child tables reference it.
            // AssessOrganizations and AssessPapers are left untouched.
            migrationBuilder.DropTable(
                name: "AssessSittings");
        }
    }
}
