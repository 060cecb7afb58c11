using Microsoft.EntityFrameworkCore.Migrations;
using ZenbeZo.Core.Data;

namespace ZenbeZo.Core.Migrations
{
    public partial class LiteAcademics : Migration
    {
        /// <summary>
        /// Reverts this migration by dropping every academic table it creates, which deletes all
        /// grading, assessment, remark and attendance data.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "AssessmentWeights");

            migrationBuilder.DropTable(
                name: "AttendanceRecords");

            migrationBuilder.DropTable(
                name: "AttendanceSubmissions");

            migrationBuilder.DropTable(
                name: "GradingScales");

            migrationBuilder.DropTable(
                name: "GradingScaleTemplates");

            migrationBuilder.DropTable(
                name: "StudentAssessments");

            migrationBuilder.DropTable(
                name: "StudentRemarks");

            // GradingSystems and GradingSystemTemplates go last. Keep them after the tables
            // dropped above so that any table referring to them is removed first.
            migrationBuilder.DropTable(
                name: "GradingSystems");

            migrationBuilder.DropTable(
                name: "GradingSystemTemplates");
        }
    }
}
