/*
 * Adds a nullable text column to StudentAssessments and fills it with each approved or closed
 * assessment's current subject name, so the column must exist before the update runs; Down removes
 * it again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable
#pragma warning disable CA1814

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260824105215_PreserveApprovedSubjectNames")]
    public partial class PreserveApprovedSubjectNames : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so that existing rows, and assessments in any other status, can stay empty.
            migrationBuilder.AddColumn<string>(
                name: "SubjectNameSnapshot",
                table: "StudentAssessments",
                type: "character varying(100)",
                maxLength: 100,
                nullable: true);

            // Joins on SubjectId. Rows whose subject no longer exists, and rows already holding a
            // snapshot, stay unchanged.
            migrationBuilder.Sql(
                """
                UPDATE "StudentAssessments" AS assessment
                SET "SubjectNameSnapshot" = subject."SubjectName"
                FROM "Subjects" AS subject
                WHERE assessment."SubjectId" = subject."Id"
                  AND assessment."Status" IN ('Approved', 'Closed')
                  AND assessment."SubjectNameSnapshot" IS NULL;
                """);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored snapshot; rerunning Up only copies the
            // subject names current at that time.
            migrationBuilder.DropColumn(
                name: "SubjectNameSnapshot",
                table: "StudentAssessments");
        }
    }
}
