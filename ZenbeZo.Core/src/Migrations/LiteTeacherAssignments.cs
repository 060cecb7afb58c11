using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZenbeZo.Core.Data;

#nullable disable

namespace ZenbeZo.Core.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(LiteDbContext))]
    [Migration("20261105124042_LiteTeacherAssignments")]
    public partial class LiteTeacherAssignments : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Guids are stored as TEXT and the bool as INTEGER. SubjectId may be null, and
            // AllSubjects is a separate non-null flag.
            migrationBuilder.CreateTable(
                name: "LiteTeacherAssignments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchoolUserId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Kind = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    ClassRoomId = table.Column<Guid>(type: "TEXT", nullable: false),
                    SubjectId = table.Column<Guid>(type: "TEXT", nullable: true),
                    AllSubjects = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // Only Id is unique, so the database accepts several rows with the same user,
                    // classroom and subject.
                    table.PrimaryKey("PK_LiteTeacherAssignments", x => x.Id);
                    // All three foreign keys cascade, so deleting a classroom, school user or
                    // subject also deletes its assignment rows.
                    table.ForeignKey(
                        name: "FK_LiteTeacherAssignments_ClassRooms_ClassRoomId",
                        column: x => x.ClassRoomId,
                        principalTable: "ClassRooms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_LiteTeacherAssignments_SchoolUsers_SchoolUserId",
                        column: x => x.SchoolUserId,
                        principalTable: "SchoolUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Rows with a null SubjectId have no subject reference, so deleting a subject
                    // never removes them.
                    table.ForeignKey(
                        name: "FK_LiteTeacherAssignments_Subjects_SubjectId",
                        column: x => x.SubjectId,
                        principalTable: "Subjects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each foreign key column gets its own index, which serves lookups and cascade
            // deletes.
            migrationBuilder.CreateIndex(
                name: "IX_LiteTeacherAssignments_ClassRoomId",
                table: "LiteTeacherAssignments",
                column: "ClassRoomId");

            migrationBuilder.CreateIndex(
                name: "IX_LiteTeacherAssignments_SchoolUserId",
                table: "LiteTeacherAssignments",
                column: "SchoolUserId");

            migrationBuilder.CreateIndex(
                name: "IX_LiteTeacherAssignments_SubjectId",
                table: "LiteTeacherAssignments",
                column: "SubjectId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its indexes and keys, and every assignment row is
            // lost.
            migrationBuilder.DropTable(
                name: "LiteTeacherAssignments");
        }
    }
}
