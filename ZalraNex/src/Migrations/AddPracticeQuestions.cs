/*
 * Creates the PracticeQuestions table in a PostgreSQL schema through Entity Framework Core, along
 * with a composite index over Status, Subject and Level. Up builds the table, its primary key and
 * then the index. Down removes the table, and the index with it.
 */
#nullable disable
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260920122702_AddPracticeQuestions")]
    public partial class AddPracticeQuestions : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Text columns declared with maxLength become character varying(n), so the database
            // rejects longer values. Options is a native PostgreSQL text array. The publish
            // fields, UpdatedAt and the answer columns may be null. The migration sets no default
            // for Id, so every insert must supply one.
            migrationBuilder.CreateTable(
                name: "PracticeQuestions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Subject = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    Level = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    Topic = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    Type = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    QuestionText = table.Column<string>(type: "text", nullable: false),
                    Options = table.Column<List<string>>(type: "text[]", nullable: true),
                    CorrectAnswer = table.Column<string>(type: "text", nullable: true),
                    MarkingGuide = table.Column<string>(type: "text", nullable: true),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    IsAiGenerated = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    PublishedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    PublishedBy = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Id alone is the primary key, so each question is identified only by its
                    // uuid.
                    table.PrimaryKey("PK_PracticeQuestions", x => x.Id);
                });

            // The index is not unique and its column order matters. Filters on Status, on Status
            // with Subject, or on all three can use it. A filter on Subject or Level without
            // Status cannot seek on it.
            migrationBuilder.CreateIndex(
                name: "IX_PracticeQuestions_Status_Subject_Level",
                table: "PracticeQuestions",
                columns: new[] { "Status", "Subject", "Level" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its primary key and index, so no separate DropIndex
            // call is needed. Any stored questions are lost.
            migrationBuilder.DropTable(
                name: "PracticeQuestions");
        }
    }
}
