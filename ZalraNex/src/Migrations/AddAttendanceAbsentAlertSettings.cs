/*
 * Adds two non-nullable boolean absence-alert settings to the Schools table, and Down drops the
 * same two columns to undo it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260823163458_AddAttendanceAbsentAlertSettings")]
    public partial class AddAttendanceAbsentAlertSettings : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows get true, so push absence alerts start switched on without a data
            // backfill.
            migrationBuilder.AddColumn<bool>(
                name: "AttendanceAbsentPushEnabled",
                table: "Schools",
                type: "boolean",
                nullable: false,
                defaultValue: true);

            // Existing rows get false, so SMS absence alerts stay off until a school enables them.
            migrationBuilder.AddColumn<bool>(
                name: "AttendanceAbsentSmsEnabled",
                table: "Schools",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any per-school values saved since Up ran.
            migrationBuilder.DropColumn(
                name: "AttendanceAbsentPushEnabled",
                table: "Schools");

            // Re-running Up afterwards restores only the default, not earlier choices.
            migrationBuilder.DropColumn(
                name: "AttendanceAbsentSmsEnabled",
                table: "Schools");
        }
    }
}
