/*
 * Defines an Entity Framework Core migration whose Up creates the AssessPaperVersions table with
 * PostgreSQL column types, a cascading foreign key to AssessPapers and a composite index, and
 * whose Down removes that table again. Up must run after AssessPapers exists.
 */
using Microsoft.EntityFrameworkCore.Migrations;
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations
{
    using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using ZalraNex.Database;

    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261009234918_AssessPaperVersions")]
    public partial class AssessPaperVersions : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only SavedByUserId and UpdatedAt accept null. Title is capped at 200 characters,
            // while SnapshotJson is unbounded text.
            migrationBuilder.CreateTable(
                name: "AssessPaperVersions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    PaperId = table.Column<Guid>(type: "uuid", nullable: false),
                    Revision = table.Column<int>(type: "integer", nullable: false),
                    QuestionCount = table.Column<int>(type: "integer", nullable: false),
                    SavedByUserId = table.Column<Guid>(type: "uuid", nullable: true),
                    SnapshotJson = table.Column<string>(type: "text", nullable: false),
                    Title = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Id has no database default here, so each row's Guid must be supplied on
                    // insert.
                    table.PrimaryKey("PK_AssessPaperVersions", x => x.Id);
                    // Every PaperId must match an existing AssessPapers.Id, and deleting a paper
                    // deletes all of its version rows with it.
                    table.ForeignKey(
                        name: "FK_AssessPaperVersions_AssessPapers_PaperId",
                        column: x => x.PaperId,
                        principalTable: "AssessPapers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The index is not unique, so one paper may hold several rows with the same CreatedAt;
            // it serves lookups by paper ordered by creation time.
            migrationBuilder.CreateIndex(
                name: "IX_AssessPaperVersions_PaperId_CreatedAt",
                table: "AssessPaperVersions",
                columns: new[] { "PaperId", "CreatedAt" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its index, its foreign key and every stored version,
            // and leaves AssessPapers untouched.
            migrationBuilder.DropTable(
                name: "AssessPaperVersions");
        }
    }
}
