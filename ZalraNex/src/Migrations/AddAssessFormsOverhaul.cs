/*
 * Entity Framework Core schema migration for the database mapped by AppDbContext. It adds two
 * tables owned by organizations, adds new columns to the AssessSittings, AssessQuestions and
 * AssessPapers tables, and indexes the new tables. Up runs in a fixed order: tables first, then
 * columns, then indexes, and last DropBackfillDefaults on the columns that were given defaults,
 * which must already exist by then. Down drops both tables and every added column. Column types
 * such as uuid, text[] and timestamp with time zone are PostgreSQL types, so the migration targets
 * that provider.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;


#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261008210213_AddAssessFormsOverhaul")]
    public partial class AddAssessFormsOverhaul : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Bank questions keep their full body in QuestionJson as text with no length limit.
            // Text is capped at 4000 characters and Kind at 10. PostgreSQL rejects a longer value
            // with an error rather than cutting it short.
            migrationBuilder.CreateTable(
                name: "AssessBankQuestions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                    Kind = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    Category = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: true),
                    CreatedByUserId = table.Column<Guid>(type: "uuid", nullable: true),
                    Type = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    Text = table.Column<string>(type: "character varying(4000)", maxLength: 4000, nullable: false),
                    QuestionJson = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessBankQuestions", x => x.Id);
                    // Cascade means that deleting a row in AssessOrganizations also deletes all of
                    // its bank questions, so no bank question can outlive its organization.
                    table.ForeignKey(
                        name: "FK_AssessBankQuestions_AssessOrganizations_OrganizationId",
                        column: x => x.OrganizationId,
                        principalTable: "AssessOrganizations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Templates store their whole question list in QuestionsJson. Name, Description,
            // Instructions and CompletionMessage have no length limit; only Kind is capped, at 10
            // characters.
            migrationBuilder.CreateTable(
                name: "AssessFormTemplates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: true),
                    Kind = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    QuestionsJson = table.Column<string>(type: "text", nullable: false),
                    Instructions = table.Column<string>(type: "text", nullable: true),
                    CompletionMessage = table.Column<string>(type: "text", nullable: true),
                    CreatedByUserId = table.Column<Guid>(type: "uuid", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessFormTemplates", x => x.Id);
                    // Same cascade rule as the bank questions: removing an organization removes
                    // its templates.
                    table.ForeignKey(
                        name: "FK_AssessFormTemplates_AssessOrganizations_OrganizationId",
                        column: x => x.OrganizationId,
                        principalTable: "AssessOrganizations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // A non-nullable column added with defaultValue fills every existing AssessSittings
            // row with false, so the NOT NULL rule holds for old rows from the start.
            migrationBuilder.AddColumn<bool>(
                name: "DrawPerCategory",
                table: "AssessSittings",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // A nullable column like this one leaves every existing question with NULL, so code
            // that reads it must handle a missing value.
            migrationBuilder.AddColumn<string>(
                name: "Category",
                table: "AssessQuestions",
                type: "character varying(60)",
                maxLength: 60,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CorrectFeedback",
                table: "AssessQuestions",
                type: "character varying(500)",
                maxLength: 500,
                nullable: true);

            // Existing questions receive an empty integer array instead of NULL, and old rows keep
            // that value until something writes to them.
            migrationBuilder.AddColumn<int[]>(
                name: "CorrectIndexes",
                table: "AssessQuestions",
                type: "integer[]",
                nullable: false,
                defaultValue: new int[0]);

            migrationBuilder.AddColumn<string>(
                name: "ImageUrl",
                table: "AssessQuestions",
                type: "character varying(500)",
                maxLength: 500,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "IncorrectFeedback",
                table: "AssessQuestions",
                type: "character varying(500)",
                maxLength: 500,
                nullable: true);

            // Same pattern as CorrectIndexes: existing rows get an empty text array, which keeps
            // the column non-nullable.
            migrationBuilder.AddColumn<string[]>(
                name: "MatchTargets",
                table: "AssessQuestions",
                type: "text[]",
                nullable: false,
                defaultValue: new string[0]);

            // numeric(18,6) keeps 12 digits before the point and 6 after. For example,
            // 1234.5678905 is stored rounded to 1234.567891, and any value of 10^12 or more is
            // rejected.
            migrationBuilder.AddColumn<decimal>(
                name: "NumberAnswer",
                table: "AssessQuestions",
                type: "numeric(18,6)",
                precision: 18,
                scale: 6,
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "NumberTolerance",
                table: "AssessQuestions",
                type: "numeric(18,6)",
                precision: 18,
                scale: 6,
                nullable: true);

            // numeric(7,2) allows values up to 99999.99, and each existing question starts with a
            // penalty of 0.
            migrationBuilder.AddColumn<decimal>(
                name: "PenaltyMarks",
                table: "AssessQuestions",
                type: "numeric(7,2)",
                precision: 7,
                scale: 2,
                nullable: false,
                defaultValue: 0m);

            migrationBuilder.AddColumn<string>(
                name: "SectionTitle",
                table: "AssessQuestions",
                type: "character varying(120)",
                maxLength: 120,
                nullable: true);

            // Both ShowIf columns are nullable integers, so every existing question gets NULL in
            // each of them.
            migrationBuilder.AddColumn<int>(
                name: "ShowIfOptionIndex",
                table: "AssessQuestions",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "ShowIfPosition",
                table: "AssessQuestions",
                type: "integer",
                nullable: true);

            // Through their defaults, existing papers get IsArchived false and Revision 0.
            // LastEditedByUserId, added next as a nullable column, stays NULL for them.
            migrationBuilder.AddColumn<bool>(
                name: "IsArchived",
                table: "AssessPapers",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<Guid>(
                name: "LastEditedByUserId",
                table: "AssessPapers",
                type: "uuid",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "Revision",
                table: "AssessPapers",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // This composite index leads with OrganizationId. It serves lookups by organization
            // alone, and also lookups that filter or sort by CreatedAt within one organization.
            migrationBuilder.CreateIndex(
                name: "IX_AssessBankQuestions_OrganizationId_CreatedAt",
                table: "AssessBankQuestions",
                columns: new[] { "OrganizationId", "CreatedAt" });

            // A single-column index that supports finding all templates of one organization.
            migrationBuilder.CreateIndex(
                name: "IX_AssessFormTemplates_OrganizationId",
                table: "AssessFormTemplates",
                column: "OrganizationId");

            // Called once for each table, after every AddColumn above, with exactly the six
            // non-nullable columns that were given a defaultValue. Those columns must exist before
            // this step, so it has to stay after them.
            migrationBuilder.DropBackfillDefaults("AssessPapers", "IsArchived", "Revision");
            migrationBuilder.DropBackfillDefaults("AssessQuestions", "CorrectIndexes", "MatchTargets", "PenaltyMarks");
            migrationBuilder.DropBackfillDefaults("AssessSittings", "DrawPerCategory");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table also drops its indexes and foreign keys, so the two indexes created
            // in Up need no separate drop step here.
            migrationBuilder.DropTable(
                name: "AssessBankQuestions");

            // Dropping these columns discards any data written to them since Up ran, and Down has
            // no way to restore it.
            migrationBuilder.DropColumn(
                name: "DrawPerCategory",
                table: "AssessSittings");

            migrationBuilder.DropColumn(
                name: "Category",
                table: "AssessQuestions");

            migrationBuilder.DropColumn(
                name: "CorrectFeedback",
                table: "AssessQuestions");

            migrationBuilder.DropColumn(
                name: "CorrectIndexes",
                table: "AssessQuestions");

            migrationBuilder.DropColumn(
                name: "ImageUrl",
                table: "AssessQuestions");

            migrationBuilder.DropColumn(
                name: "IncorrectFeedback",
                table: "AssessQuestions");

            migrationBuilder.DropColumn(
                name: "MatchTargets",
                table: "AssessQuestions");

            migrationBuilder.DropColumn(
                name: "NumberAnswer",
                table: "AssessQuestions");

            migrationBuilder.DropColumn(
                name: "NumberTolerance",
                table: "AssessQuestions");

            migrationBuilder.DropColumn(
                name: "PenaltyMarks",
                table: "AssessQuestions");

            migrationBuilder.DropColumn(
                name: "SectionTitle",
                table: "AssessQuestions");

            migrationBuilder.DropColumn(
                name: "ShowIfOptionIndex",
                table: "AssessQuestions");

            migrationBuilder.DropColumn(
                name: "ShowIfPosition",
                table: "AssessQuestions");

            migrationBuilder.DropColumn(
                name: "IsArchived",
                table: "AssessPapers");

            migrationBuilder.DropColumn(
                name: "LastEditedByUserId",
                table: "AssessPapers");

            migrationBuilder.DropColumn(
                name: "Revision",
                table: "AssessPapers");

            // The templates table is dropped last. Neither new table references the other, since
            // both depend only on AssessOrganizations, so the order in which they are dropped does
            // not matter.
            migrationBuilder.DropTable(
                name: "AssessFormTemplates");
        }
    }
}
