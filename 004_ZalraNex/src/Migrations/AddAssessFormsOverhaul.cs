using Microsoft.EntityFrameworkCore.Migrations;


#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddAssessFormsOverhaul : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverses the table and columns this migration adds, so any bank questions and values
            // stored in them are lost and are not restored by running Up again. The table goes
            // first; no foreign keys are dropped here, so nothing shown depends on it.
            migrationBuilder.DropTable(
                name: "AssessBankQuestions");

            // Sittings fall back to drawing without a per-category setting once this column is
            // gone.
            migrationBuilder.DropColumn(
                name: "DrawPerCategory",
                table: "AssessSittings");

            // Each question extension column is dropped one at a time; the order among them does
            // not matter because none references another.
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

            // Paper archive state, last editor and revision counter are dropped together, so
            // papers lose that tracking.
            migrationBuilder.DropColumn(
                name: "IsArchived",
                table: "AssessPapers");

            migrationBuilder.DropColumn(
                name: "LastEditedByUserId",
                table: "AssessPapers");

            migrationBuilder.DropColumn(
                name: "Revision",
                table: "AssessPapers");
        }
    }
}
