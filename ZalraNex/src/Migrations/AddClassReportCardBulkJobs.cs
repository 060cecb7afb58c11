/*
 * Creates and drops a PostgreSQL table that records bulk report-card jobs for one class, academic
 * year and term, with their status, student counts, optional file link, expiry and failure reason.
 * Up builds the table with its keys and then adds an index on it; Down removes the table.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260929100000_AddClassReportCardBulkJobs")]
    public partial class AddClassReportCardBulkJobs : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only SchoolId gets a foreign key; ClassRoomId, AcademicYearId, TermId and
            // RequestedByUserId are plain uuid columns with no database constraint behind them.
            // Status is stored as text capped at 20 characters.
            migrationBuilder.CreateTable(
                name: "ClassReportCardBulkJobs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    ClassRoomId = table.Column<Guid>(type: "uuid", nullable: false),
                    AcademicYearId = table.Column<Guid>(type: "uuid", nullable: false),
                    TermId = table.Column<Guid>(type: "uuid", nullable: false),
                    RequestedByUserId = table.Column<Guid>(type: "uuid", nullable: false),
                    RequestedByName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    FileProxyUrl = table.Column<string>(type: "text", nullable: true),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    TotalStudents = table.Column<int>(type: "integer", nullable: false),
                    IncludedCount = table.Column<int>(type: "integer", nullable: false),
                    NotReadyJson = table.Column<string>(type: "text", nullable: true),
                    CompletedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    FailureReason = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // No default value is set for Id here, so each inserted row must arrive with
                    // its Guid already filled in.
                    table.PrimaryKey("PK_ClassReportCardBulkJobs", x => x.Id);
                    // With cascade, deleting a school row also deletes every job row that
                    // references it.
                    table.ForeignKey(
                        name: "FK_ClassReportCardBulkJobs_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Because SchoolId comes first, this index serves queries filtering by school alone or
            // by school and status, but not by status alone.
            migrationBuilder.CreateIndex(
                name: "IX_ClassReportCardBulkJobs_SchoolId_Status",
                table: "ClassReportCardBulkJobs",
                columns: new[] { "SchoolId", "Status" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its keys, index and every stored job row, so no
            // separate DropIndex is needed.
            migrationBuilder.DropTable(
                name: "ClassReportCardBulkJobs");
        }
    }
}
