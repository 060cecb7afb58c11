/*
 * Moves two attendance settings, TotalSchoolDays and UseRemarksForAttendance, from the Schools
 * table to the Terms table. Up drops both Schools columns and then adds them to Terms, and Down
 * does the reverse; neither direction copies stored values across.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260814120505_MoveAttendanceSettingsToTerm")]
    public partial class MoveAttendanceSettingsToTerm : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Any values already stored per school are lost at this step.
            migrationBuilder.DropColumn(
                name: "TotalSchoolDays",
                table: "Schools");

            migrationBuilder.DropColumn(
                name: "UseRemarksForAttendance",
                table: "Schools");

            // Nullable, so existing term rows get null.
            migrationBuilder.AddColumn<int>(
                name: "TotalSchoolDays",
                table: "Terms",
                type: "integer",
                nullable: true);

            // Non-nullable, so the default false fills every existing term row.
            migrationBuilder.AddColumn<bool>(
                name: "UseRemarksForAttendance",
                table: "Terms",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Must follow the AddColumn above, which creates the column this call names.
            migrationBuilder.DropBackfillDefaults("Terms", "UseRemarksForAttendance");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Removing the Terms columns discards every term-level value.
            migrationBuilder.DropColumn(
                name: "TotalSchoolDays",
                table: "Terms");

            migrationBuilder.DropColumn(
                name: "UseRemarksForAttendance",
                table: "Terms");

            migrationBuilder.AddColumn<int>(
                name: "TotalSchoolDays",
                table: "Schools",
                type: "integer",
                nullable: true);

            // Existing school rows get false, not their former term values.
            migrationBuilder.AddColumn<bool>(
                name: "UseRemarksForAttendance",
                table: "Schools",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }
    }
}
