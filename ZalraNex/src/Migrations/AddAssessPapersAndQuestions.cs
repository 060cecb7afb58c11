/*
 * Adds the assessment schema for PostgreSQL: a table of papers owned by organizations and a table
 * of questions owned by papers, with indexes on both foreign keys. Up creates papers before
 * questions because the question foreign key needs the paper table to exist, and Down drops them
 * in the reverse order. Deleting an organization cascades to its papers, and each removed paper
 * cascades to its questions.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261007212000_AddAssessPapersAndQuestions")]
    public partial class AddAssessPapersAndQuestions : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Kind gets a database default of "Quiz", so inserts that leave it out still fill this
            // non-null column; Description, Instructions, CreatedByUserId and UpdatedAt may be
            // null.
            migrationBuilder.CreateTable(
                name: "AssessPapers",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                    Title = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    Description = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    Instructions = table.Column<string>(type: "character varying(4000)", maxLength: 4000, nullable: true),
                    Kind = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false, defaultValue: "Quiz"),
                    CreatedByUserId = table.Column<Guid>(type: "uuid", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessPapers", x => x.Id);
                    // The AssessOrganizations table must already exist when this runs, or creating
                    // the constraint fails.
                    table.ForeignKey(
                        name: "FK_AssessPapers_AssessOrganizations_OrganizationId",
                        column: x => x.OrganizationId,
                        principalTable: "AssessOrganizations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Options and AcceptedAnswers are non-null PostgreSQL text arrays, so a question with
            // no entries stores an empty array rather than null. Marks as numeric(7,2) holds at
            // most five digits before the point, so 99999.99 is the largest value.
            migrationBuilder.CreateTable(
                name: "AssessQuestions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    PaperId = table.Column<Guid>(type: "uuid", nullable: false),
                    SortOrder = table.Column<int>(type: "integer", nullable: false),
                    Type = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    Text = table.Column<string>(type: "character varying(4000)", maxLength: 4000, nullable: false),
                    Marks = table.Column<decimal>(type: "numeric(7,2)", precision: 7, scale: 2, nullable: false),
                    IsRequired = table.Column<bool>(type: "boolean", nullable: false),
                    Options = table.Column<string[]>(type: "text[]", nullable: false),
                    CorrectOptionIndex = table.Column<int>(type: "integer", nullable: true),
                    AcceptedAnswers = table.Column<string[]>(type: "text[]", nullable: false),
                    Explanation = table.Column<string>(type: "character varying(2000)", maxLength: 2000, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessQuestions", x => x.Id);
                    // Cascade means deleting a paper removes all of its questions in the same
                    // statement.
                    table.ForeignKey(
                        name: "FK_AssessQuestions_AssessPapers_PaperId",
                        column: x => x.PaperId,
                        principalTable: "AssessPapers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // OrganizationId gets its own index because the foreign key constraint does not create
            // one in PostgreSQL.
            migrationBuilder.CreateIndex(
                name: "IX_AssessPapers_OrganizationId",
                table: "AssessPapers",
                column: "OrganizationId");

            // This composite index serves lookups by paper ordered by SortOrder. It is not unique,
            // so two questions in one paper may share a SortOrder value.
            migrationBuilder.CreateIndex(
                name: "IX_AssessQuestions_PaperId_SortOrder",
                table: "AssessQuestions",
                columns: new[] { "PaperId", "SortOrder" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "AssessQuestions");

            // AssessPapers is dropped second because AssessQuestions holds a foreign key to it.
            migrationBuilder.DropTable(
                name: "AssessPapers");
        }
    }
}
