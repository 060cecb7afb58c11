using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261009221535_AssessQuestionGroupsAndSittingRecycleBin")]
    public partial class AssessQuestionGroupsAndSittingRecycleBin : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so existing questions can stay ungrouped; null means the question belongs
            // to no group.
            migrationBuilder.AddColumn<Guid>(
                name: "QuestionGroupId",
                table: "AssessQuestions",
                type: "uuid",
                nullable: true);

            // The column is non-nullable, so existing rows need a value. Every question already
            // present gets 0, which gives them all the same order until they are reordered.
            migrationBuilder.AddColumn<int>(
                name: "OrderIndex",
                table: "AssessQuestions",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // Null means the sitting is not in the recycle bin; a value records when it was moved
            // there.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "DeletedAt",
                table: "AssessSittings",
                type: "timestamp with time zone",
                nullable: true);

            migrationBuilder.CreateTable(
                name: "AssessQuestionGroups",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    TestId = table.Column<Guid>(type: "uuid", nullable: false),
                    Title = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    OrderIndex = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessQuestionGroups", x => x.Id);
                    // Deleting a test cascades to its groups, and through the SetNull key above,
                    // clears QuestionGroupId on the questions that were in those groups.
                    table.ForeignKey(
                        name: "FK_AssessQuestionGroups_AssessTests_TestId",
                        column: x => x.TestId,
                        principalTable: "AssessTests",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Matches lookups of a group's questions sorted by OrderIndex.
            migrationBuilder.CreateIndex(
                name: "IX_AssessQuestions_QuestionGroupId_OrderIndex",
                table: "AssessQuestions",
                columns: new[] { "QuestionGroupId", "OrderIndex" });

            // Matches lookups of a test's groups sorted by OrderIndex.
            migrationBuilder.CreateIndex(
                name: "IX_AssessQuestionGroups_TestId_OrderIndex",
                table: "AssessQuestionGroups",
                columns: new[] { "TestId", "OrderIndex" });

            // Added only after the groups table exists. SetNull means deleting a group leaves its
            // questions in place, ungrouped, instead of deleting them.
            migrationBuilder.AddForeignKey(
                name: "FK_AssessQuestions_AssessQuestionGroups_QuestionGroupId",
                table: "AssessQuestions",
                column: "QuestionGroupId",
                principalTable: "AssessQuestionGroups",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Must run before dropping AssessQuestionGroups, because this constraint references
            // that table and would block the drop.
            migrationBuilder.DropForeignKey(
                name: "FK_AssessQuestions_AssessQuestionGroups_QuestionGroupId",
                table: "AssessQuestions");

            migrationBuilder.DropTable(
                name: "AssessQuestionGroups");

            migrationBuilder.DropIndex(
                name: "IX_AssessQuestions_QuestionGroupId_OrderIndex",
                table: "AssessQuestions");

            migrationBuilder.DropColumn(
                name: "QuestionGroupId",
                table: "AssessQuestions");

            migrationBuilder.DropColumn(
                name: "OrderIndex",
                table: "AssessQuestions");

            migrationBuilder.DropColumn(
                name: "DeletedAt",
                table: "AssessSittings");
        }
    }
}
