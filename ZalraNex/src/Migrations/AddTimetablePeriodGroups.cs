using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260919191346_AddTimetablePeriodGroups")]
    public partial class AddTimetablePeriodGroups : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each group belongs to one school. Deleting the school removes its groups, and
            // through the cascade below, their periods too.
            migrationBuilder.CreateTable(
                name: "TimetablePeriodGroups",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchoolId = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TimetablePeriodGroups", x => x.Id);
                    table.ForeignKey(
                        name: "FK_TimetablePeriodGroups_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalTable: "Schools",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Nullable, so existing classrooms stay valid without a group. The SetNull key below
            // clears the link when a group is deleted.
            migrationBuilder.AddColumn<Guid>(
                name: "TimetablePeriodGroupId",
                table: "ClassRooms",
                type: "uuid",
                nullable: true);

            // Unlike the classroom link, a period must belong to a group, so this column is not
            // nullable.
            migrationBuilder.AddColumn<Guid>(
                name: "TimetablePeriodGroupId",
                table: "TimetablePeriods",
                type: "uuid",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            migrationBuilder.CreateIndex(
                name: "IX_ClassRooms_TimetablePeriodGroupId",
                table: "ClassRooms",
                column: "TimetablePeriodGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_TimetablePeriodGroups_SchoolId",
                table: "TimetablePeriodGroups",
                column: "SchoolId");

            // The group comes first so a group's periods are read in Order. The index is not
            // unique, so two periods in one group may share an Order.
            migrationBuilder.CreateIndex(
                name: "IX_TimetablePeriods_TimetablePeriodGroupId_Order",
                table: "TimetablePeriods",
                columns: new[] { "TimetablePeriodGroupId", "Order" });

            migrationBuilder.AddForeignKey(
                name: "FK_ClassRooms_TimetablePeriodGroups_TimetablePeriodGroupId",
                table: "ClassRooms",
                column: "TimetablePeriodGroupId",
                principalTable: "TimetablePeriodGroups",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);

            // Cascade: deleting a group removes its periods. Slots reference periods with
            // Restrict, so deleting a group whose periods are used by slots is rejected.
            migrationBuilder.AddForeignKey(
                name: "FK_TimetablePeriods_TimetablePeriodGroups_TimetablePeriodGroup~",
                table: "TimetablePeriods",
                column: "TimetablePeriodGroupId",
                principalTable: "TimetablePeriodGroups",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Runs last, once the column and its foreign key are in place.
            migrationBuilder.DropBackfillDefaults("TimetablePeriods", "TimetablePeriodGroupId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Foreign keys pointing at TimetablePeriodGroups are dropped first, because PostgreSQL
            // will not drop a table that is still referenced.
            migrationBuilder.DropForeignKey(
                name: "FK_ClassRooms_TimetablePeriodGroups_TimetablePeriodGroupId",
                table: "ClassRooms");

            migrationBuilder.DropForeignKey(
                name: "FK_TimetablePeriods_TimetablePeriodGroups_TimetablePeriodGroup~",
                table: "TimetablePeriods");

            migrationBuilder.DropIndex(
                name: "IX_ClassRooms_TimetablePeriodGroupId",
                table: "ClassRooms");

            migrationBuilder.DropIndex(
                name: "IX_TimetablePeriods_TimetablePeriodGroupId_Order",
                table: "TimetablePeriods");

            // Dropping the table also removes IX_TimetablePeriodGroups_SchoolId, so that index has
            // no DropIndex of its own.
            migrationBuilder.DropTable(
                name: "TimetablePeriodGroups");

            migrationBuilder.DropColumn(
                name: "TimetablePeriodGroupId",
                table: "ClassRooms");

            // Every period's group assignment is lost here and is not restored if Up runs again.
            migrationBuilder.DropColumn(
                name: "TimetablePeriodGroupId",
                table: "TimetablePeriods");
        }
    }
}
