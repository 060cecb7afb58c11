#nullable disable
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddPracticeQuestions : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Undoes the Up step by dropping the whole PracticeQuestions table, so every stored
            // practice question is lost on rollback.
            migrationBuilder.DropTable(
                name: "PracticeQuestions");
        }
    }
}
