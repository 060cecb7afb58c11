/*
 * Replaces term attendance closures with attendance settings. Up drops the TermAttendanceClosures
 * table, adds a nullable DaysPresent count to StudentRemarks, and gives Schools a nullable
 * TotalSchoolDays and a UseRemarksForAttendance flag. Down removes the three columns and recreates
 * the closure table with its primary key, its cascade from Terms and its unique TermId index.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class RemoveAttendanceClosureAddSettingsAndRemarksAttendance : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the table deletes its rows. Down recreates the table empty, so closures
            // recorded before Up do not come back.
            migrationBuilder.DropTable(
                name: "TermAttendanceClosures");

            // Nullable, so existing remarks get no value rather than a made-up count.
            migrationBuilder.AddColumn<int>(
                name: "DaysPresent",
                table: "StudentRemarks",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "TotalSchoolDays",
                table: "Schools",
                type: "integer",
                nullable: true);

            // The column is not null with a default of false, so every existing school row reads
            // false once the column is added.
            migrationBuilder.AddColumn<bool>(
                name: "UseRemarksForAttendance",
                table: "Schools",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "DaysPresent",
                table: "StudentRemarks");

            migrationBuilder.DropColumn(
                name: "TotalSchoolDays",
                table: "Schools");

            migrationBuilder.DropColumn(
                name: "UseRemarksForAttendance",
                table: "Schools");

            // The column types (uuid, timestamp with time zone, character varying) are
            // PostgreSQL's, matching the rest of this schema.
            migrationBuilder.CreateTable(
                name: "TermAttendanceClosures",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    TermId = table.Column<Guid>(type: "uuid", nullable: false),
                    ClosedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    ClosedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TermAttendanceClosures", x => x.Id);
                    // Deleting a term deletes its closure row.
                    table.ForeignKey(
                        name: "FK_TermAttendanceClosures_Terms_TermId",
                        column: x => x.TermId,
                        principalTable: "Terms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Unique on TermId, so the recreated table allows at most one closure row per term.
            migrationBuilder.CreateIndex(
                name: "IX_TermAttendanceClosures_TermId",
                table: "TermAttendanceClosures",
                column: "TermId",
                unique: true);
        }
    }
}
