/*
 * An Entity Framework Core migration that adds storage for assessment attempts and new integrity
 * settings on sittings. Up creates AssessAttempts first, then AssessAnswers and
 * AssessAttemptDetails, which both reference it by foreign key. It then adds four columns to
 * AssessSittings, builds the indexes, and finally calls DropBackfillDefaults on three of the new
 * columns. Down reverses this: it drops the two child tables before AssessAttempts, then drops the
 * added columns.
 */
#pragma warning disable CA1062
#pragma warning disable CA1814 // Prefer jagged arrays

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

namespace ZalraNex.Migrations;

/// <inheritdoc />
[DbContext(typeof(AppDbContext))]
[Migration("20261007215731_AddAssessAttemptsAndIntegritySettings")]
public partial class AddAssessAttemptsAndIntegritySettings : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // This table must exist before AssessAnswers and AssessAttemptDetails are created, because
        // their foreign keys point at it. CandidateId and StudentId are both nullable, so a row
        // can carry either one, both or neither. Score and MaxScore use numeric(8,2): eight digits
        // with two after the point, so the largest value is 999999.99.
        migrationBuilder.CreateTable(
            name: "AssessAttempts",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                SittingId = table.Column<Guid>(type: "uuid", nullable: false),
                CandidateId = table.Column<Guid>(type: "uuid", nullable: true),
                StudentId = table.Column<Guid>(type: "uuid", nullable: true),
                Name = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                Email = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                TokenHash = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                StartedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                DeadlineAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                SubmittedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                SubmitReason = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: true),
                ActiveTabId = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: true),
                IsVoided = table.Column<bool>(type: "boolean", nullable: false),
                TabSwitches = table.Column<int>(type: "integer", nullable: false),
                PasteAttempts = table.Column<int>(type: "integer", nullable: false),
                FullscreenExits = table.Column<int>(type: "integer", nullable: false),
                Takeovers = table.Column<int>(type: "integer", nullable: false),
                LastSeenAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                IpAddress = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: true),
                MaxScore = table.Column<decimal>(type: "numeric(8,2)", precision: 8, scale: 2, nullable: false),
                Score = table.Column<decimal>(type: "numeric(8,2)", precision: 8, scale: 2, nullable: false),
                PendingMarking = table.Column<int>(type: "integer", nullable: false),
                CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_AssessAttempts", x => x.Id);
                // With SetNull, deleting a candidate keeps the attempt and clears its CandidateId.
                // The row then drops out of the filtered unique index on CandidateId, because that
                // filter requires CandidateId IS NOT NULL.
                table.ForeignKey(
                    name: "FK_AssessAttempts_AssessCandidates_CandidateId",
                    column: x => x.CandidateId,
                    principalTable: "AssessCandidates",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.SetNull);
                // With Cascade, deleting a sitting deletes its attempts. Those deletions in turn
                // cascade to the attempts' answers and detail rows through the foreign keys
                // defined on those tables.
                table.ForeignKey(
                    name: "FK_AssessAttempts_AssessSittings_SittingId",
                    column: x => x.SittingId,
                    principalTable: "AssessSittings",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // AwardedMarks is numeric(7,2), so a single answer can hold at most 99999.99 marks.
        // IsCorrect and AwardedMarks are nullable, so an answer can be stored before it has been
        // judged.
        migrationBuilder.CreateTable(
            name: "AssessAnswers",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                AttemptId = table.Column<Guid>(type: "uuid", nullable: false),
                QuestionId = table.Column<Guid>(type: "uuid", nullable: false),
                SelectedOptionIndex = table.Column<int>(type: "integer", nullable: true),
                Text = table.Column<string>(type: "character varying(10000)", maxLength: 10000, nullable: true),
                IsCorrect = table.Column<bool>(type: "boolean", nullable: true),
                AwardedMarks = table.Column<decimal>(type: "numeric(7,2)", precision: 7, scale: 2, nullable: true),
                NeedsMarking = table.Column<bool>(type: "boolean", nullable: false),
                Feedback = table.Column<string>(type: "character varying(2000)", maxLength: 2000, nullable: true),
                MarkedByUserId = table.Column<Guid>(type: "uuid", nullable: true),
                MarkedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_AssessAnswers", x => x.Id);
                table.ForeignKey(
                    name: "FK_AssessAnswers_AssessAttempts_AttemptId",
                    column: x => x.AttemptId,
                    principalTable: "AssessAttempts",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
                // No onDelete is given, so the migration default of NoAction applies. Deleting a
                // question that still has answers is therefore refused by the database rather than
                // cascading.
                table.ForeignKey(
                    name: "FK_AssessAnswers_AssessQuestions_QuestionId",
                    column: x => x.QuestionId,
                    principalTable: "AssessQuestions",
                    principalColumn: "Id");
            });

        // Rows belong to one attempt and are deleted with it. Label and Value are unbounded text
        // and required, and SortOrder is stored alongside them.
        migrationBuilder.CreateTable(
            name: "AssessAttemptDetails",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                AttemptId = table.Column<Guid>(type: "uuid", nullable: false),
                SortOrder = table.Column<int>(type: "integer", nullable: false),
                Label = table.Column<string>(type: "text", nullable: false),
                Value = table.Column<string>(type: "text", nullable: false),
                CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_AssessAttemptDetails", x => x.Id);
                table.ForeignKey(
                    name: "FK_AssessAttemptDetails_AssessAttempts_AttemptId",
                    column: x => x.AttemptId,
                    principalTable: "AssessAttempts",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // The column is non-nullable, so existing sittings are filled with false when it is added.
        migrationBuilder.AddColumn<bool>(
            name: "BlockCopyPaste",
            table: "AssessSittings",
            type: "boolean",
            nullable: false,
            defaultValue: false);

        // The column is nullable, so existing sittings get null here and no default is needed.
        migrationBuilder.AddColumn<int>(
            name: "MaxTabSwitches",
            table: "AssessSittings",
            type: "integer",
            nullable: true);

        // Existing sittings receive an empty string, since the column is required but no mode
        // value is set in this migration.
        migrationBuilder.AddColumn<string>(
            name: "NavigationMode",
            table: "AssessSittings",
            type: "character varying(20)",
            maxLength: 20,
            nullable: false,
            defaultValue: "");

        migrationBuilder.AddColumn<bool>(
            name: "RequireFullscreen",
            table: "AssessSittings",
            type: "boolean",
            nullable: false,
            defaultValue: false);

        // Being unique, this index allows only one answer per question within an attempt;
        // inserting a second answer for the same pair fails. Because AttemptId is the leading
        // column, the index also serves lookups by attempt alone, so AssessAnswers gets no
        // separate AttemptId index.
        migrationBuilder.CreateIndex(
            name: "IX_AssessAnswers_AttemptId_QuestionId",
            table: "AssessAnswers",
            columns: new[] { "AttemptId", "QuestionId" },
            unique: true);

        // This covers the QuestionId foreign key, which cannot use the composite index above
        // because QuestionId is not its leading column.
        migrationBuilder.CreateIndex(
            name: "IX_AssessAnswers_QuestionId",
            table: "AssessAnswers",
            column: "QuestionId");

        migrationBuilder.CreateIndex(
            name: "IX_AssessAttemptDetails_AttemptId",
            table: "AssessAttemptDetails",
            column: "AttemptId");

        // Uniqueness here applies only to rows that are not voided and have a candidate. For
        // example, a candidate with one voided attempt can still get a new one, but a second live
        // attempt is rejected. Column names are quoted because PostgreSQL folds unquoted
        // identifiers to lower case.
        migrationBuilder.CreateIndex(
            name: "IX_AssessAttempts_CandidateId",
            table: "AssessAttempts",
            column: "CandidateId",
            unique: true,
            filter: "\"IsVoided\" = false AND \"CandidateId\" IS NOT NULL");

        migrationBuilder.CreateIndex(
            name: "IX_AssessAttempts_SittingId",
            table: "AssessAttempts",
            column: "SittingId");

        // This allows at most one non-voided attempt per student in each sitting. Rows with a null
        // StudentId are excluded, so attempts made without a student are not limited by this
        // index.
        migrationBuilder.CreateIndex(
            name: "IX_AssessAttempts_SittingId_StudentId",
            table: "AssessAttempts",
            columns: new[] { "SittingId", "StudentId" },
            unique: true,
            filter: "\"IsVoided\" = false AND \"StudentId\" IS NOT NULL");

        // This index is not unique, so the database itself does not prevent two attempts from
        // having the same TokenHash.
        migrationBuilder.CreateIndex(
            name: "IX_AssessAttempts_TokenHash",
            table: "AssessAttempts",
            column: "TokenHash");

        // The three columns named are the non-nullable ones added above with a default value;
        // MaxTabSwitches is nullable and is left out.
        migrationBuilder.DropBackfillDefaults("AssessSittings", "BlockCopyPaste", "NavigationMode", "RequireFullscreen");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The two child tables are dropped before AssessAttempts, because their foreign keys
        // reference it and would block dropping it first.
        migrationBuilder.DropTable(
            name: "AssessAnswers");

        migrationBuilder.DropTable(
            name: "AssessAttemptDetails");

        migrationBuilder.DropTable(
            name: "AssessAttempts");

        // Dropping these columns discards each sitting's stored integrity settings, and rerunning
        // Up restores only the defaults.
        migrationBuilder.DropColumn(
            name: "BlockCopyPaste",
            table: "AssessSittings");

        migrationBuilder.DropColumn(
            name: "MaxTabSwitches",
            table: "AssessSittings");

        migrationBuilder.DropColumn(
            name: "NavigationMode",
            table: "AssessSittings");

        migrationBuilder.DropColumn(
            name: "RequireFullscreen",
            table: "AssessSittings");
    }
}
