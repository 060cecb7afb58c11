/*
 * Creates three tables keyed by school: data export requests, deletion code requests and deletion
 * requests. Each has a UUID key, creation and update timestamps and an index led by SchoolId. The
 * DbContext and Migration attributes tie the class to AppDbContext and give the identifier under
 * which Entity Framework orders and records it. Every foreign key points at Schools, so that table
 * must already exist when this runs, and each table is created before the index that needs it.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260827100000_AddSchoolDataExportAndDeletionRequests")]
    public partial class AddSchoolDataExportAndDeletionRequests : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Status is kept as a string of up to 20 characters and Categories as a plain integer.
            // The result location, completion time and failure reason are nullable, so a request
            // can be stored before it has finished.
            migrationBuilder.CreateTable(
                name: "SchoolDataExportRequests",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    RequestedByUserId = table.Column<Guid>(type: "uuid", nullable: false),
                    RequestedByName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    RequestedByEmail = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    Categories = table.Column<int>(type: "integer", nullable: false),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    FileProxyUrl = table.Column<string>(type: "text", nullable: true),
                    CompletedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    FailureReason = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchoolDataExportRequests", x => x.Id);
                    // Restrict: the database refuses to delete a school while any export request
                    // row still points at it.
                    table.ForeignKey(
                        name: "FK_SchoolDataExportRequests_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // CodeHash and ExpiresAt are required, so each row carries a stored code value and an
            // expiry time; IsCancellation is a required flag with no default.
            migrationBuilder.CreateTable(
                name: "SchoolDeletionCodeRequests",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    IsCancellation = table.Column<bool>(type: "boolean", nullable: false),
                    CodeHash = table.Column<string>(type: "text", nullable: false),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchoolDeletionCodeRequests", x => x.Id);
                    // Cascade: deleting a school deletes its code request rows along with it,
                    // unlike the other two tables created here.
                    table.ForeignKey(
                        name: "FK_SchoolDeletionCodeRequests_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Both requester columns and every progress column are nullable. A row can therefore
            // be created with only its school, origin, status and scheduled time, and the rest set
            // later.
            migrationBuilder.CreateTable(
                name: "SchoolDeletionRequests",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    Origin = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    RequestedByUserId = table.Column<Guid>(type: "uuid", nullable: true),
                    RequestedByAdminId = table.Column<Guid>(type: "uuid", nullable: true),
                    ScheduledDeletionAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    CancelledByUserId = table.Column<Guid>(type: "uuid", nullable: true),
                    CancelledAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ApprovedForPurgeByAdminId = table.Column<Guid>(type: "uuid", nullable: true),
                    ApprovedForPurgeAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    PurgeStartedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    PurgedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    FailureReason = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchoolDeletionRequests", x => x.Id);
                    // Restrict again: a school cannot be deleted while a deletion request row
                    // references it, so those rows have to be removed before the school row
                    // itself.
                    table.ForeignKey(
                        name: "FK_SchoolDeletionRequests_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Non-unique composite index that serves lookups by school and status together, and by
            // school alone since SchoolId leads. A school may hold several rows with the same
            // status.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolDataExportRequests_SchoolId_Status",
                table: "SchoolDataExportRequests",
                columns: new[] { "SchoolId", "Status" });

            // Not unique, so one school can have many code request rows at once.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolDeletionCodeRequests_SchoolId",
                table: "SchoolDeletionCodeRequests",
                column: "SchoolId");

            // Same shape as the export index, again allowing several requests with one status per
            // school.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolDeletionRequests_SchoolId_Status",
                table: "SchoolDeletionRequests",
                columns: new[] { "SchoolId", "Status" });
        }
    }
}
