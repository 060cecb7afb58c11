using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddExamCandidates : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back drops the whole ExamCandidates table, so every stored candidate row is
            // lost and not restored.
            migrationBuilder.DropTable(
                name: "ExamCandidates");
        }
    }
}
