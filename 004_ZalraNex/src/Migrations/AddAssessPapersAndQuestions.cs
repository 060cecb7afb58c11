using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddAssessPapersAndQuestions : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // AssessQuestions is dropped first because its rows may reference AssessPapers, so
            // dropping papers first could fail.
            migrationBuilder.DropTable(
                name: "AssessQuestions");

            migrationBuilder.DropTable(
                name: "AssessPapers");
        }
    }
}
