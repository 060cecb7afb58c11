#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260907133930_AddHomeworkFieldsToAnnouncement")]
    public partial class AddHomeworkFieldsToAnnouncement : Migration {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // DueDate and SubjectId are nullable, so existing announcements stay valid without
            // values.
            migrationBuilder.AddColumn<DateOnly>(
                name: "DueDate",
                table: "Announcements",
                type: "date",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "SubjectId",
                table: "Announcements",
                type: "uuid",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Announcements_SubjectId",
                table: "Announcements",
                column: "SubjectId");

            // SetNull clears SubjectId when a subject is deleted and keeps the announcement. This
            // depends on the column being nullable.
            migrationBuilder.AddForeignKey(
                name: "FK_Announcements_Subjects_SubjectId",
                table: "Announcements",
                column: "SubjectId",
                principalTable: "Subjects",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key is dropped before the index and column, because the constraint
            // depends on the column.
            migrationBuilder.DropForeignKey(
                name: "FK_Announcements_Subjects_SubjectId",
                table: "Announcements");

            migrationBuilder.DropIndex(
                name: "IX_Announcements_SubjectId",
                table: "Announcements");

            // Dropping the columns discards any due dates and subject links that were stored.
            migrationBuilder.DropColumn(
                name: "DueDate",
                table: "Announcements");

            migrationBuilder.DropColumn(
                name: "SubjectId",
                table: "Announcements");
        }
    }
}
