using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260920121746_MakeAiCompletionLogSchoolIdNullable")]
    public partial class MakeAiCompletionLogSchoolIdNullable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Log rows can now be stored without a school.
            migrationBuilder.AlterColumn<Guid>(
                name: "SchoolId",
                table: "AiCompletionLogs",
                type: "uuid",
                nullable: true,
                oldClrType: typeof(Guid),
                oldType: "uuid");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Fails if any log row still has a null SchoolId. Such rows must be deleted or given a
            // school before rolling back.
            migrationBuilder.AlterColumn<Guid>(
                name: "SchoolId",
                table: "AiCompletionLogs",
                type: "uuid",
                nullable: false,
                oldClrType: typeof(Guid),
                oldType: "uuid",
                oldNullable: true);
        }
    }
}
