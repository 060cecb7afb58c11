using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddTimetabling : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Foreign keys go first: PostgreSQL will not drop the Staff-linked columns or their
            // indexes while a constraint still references them, and dropping them early leaves no
            // dependency on tables removed later.
            migrationBuilder.DropForeignKey(
                name: "FK_ClassSubjects_Staff_TeacherId",
                table: "ClassSubjects");

            migrationBuilder.DropForeignKey(
                name: "FK_SchoolUsers_Staff_StaffId",
                table: "SchoolUsers");

            // Alert logs are dropped before slots, and slots before periods, so each table goes
            // before the one it references.
            migrationBuilder.DropTable(
                name: "TimetableSlotAlertLogs");

            migrationBuilder.DropTable(
                name: "TimetableSlots");

            migrationBuilder.DropTable(
                name: "TimetablePeriods");

            // Indexes are dropped before their columns; dropping the column would remove them
            // anyway, but this keeps the order explicit.
            migrationBuilder.DropIndex(
                name: "IX_SchoolUsers_StaffId",
                table: "SchoolUsers");

            migrationBuilder.DropIndex(
                name: "IX_ClassSubjects_TeacherId",
                table: "ClassSubjects");

            migrationBuilder.DropColumn(
                name: "StaffId",
                table: "SchoolUsers");

            migrationBuilder.DropColumn(
                name: "ClassReminderPushEnabled",
                table: "Schools");

            migrationBuilder.DropColumn(
                name: "ClassReminderSmsEnabled",
                table: "Schools");

            migrationBuilder.DropColumn(
                name: "TeacherId",
                table: "ClassSubjects");

            // Dropping these columns discards their stored values; running Up again recreates them
            // empty.
            migrationBuilder.DropColumn(
                name: "WeeklyFrequency",
                table: "ClassSubjects");

        }
    }
}
