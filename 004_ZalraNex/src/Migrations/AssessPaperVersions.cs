#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations
{
    using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using ZalraNex.Database;

    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261009234918_AssessPaperVersions")]
    public partial class AssessPaperVersions : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Rows already present get version 0 because the column is non-nullable; new rows must
            // supply their own value.
            migrationBuilder.AddColumn<int>(
                name: "version",
                table: "student_paper_versions",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<string>(
                name: "public_assess_token",
                table: "student_papers",
                type: "text",
                nullable: true);

            // PostgreSQL unique indexes treat NULLs as distinct, so any number of papers may lack
            // a token while two papers can never share one.
            migrationBuilder.CreateIndex(
                name: "ix_student_papers_public_assess_token",
                table: "student_papers",
                column: "public_assess_token",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the index first keeps it from depending on a column that is about to go
            // away.
            migrationBuilder.DropIndex(
                name: "ix_student_papers_public_assess_token",
                table: "student_papers");

            migrationBuilder.DropColumn(
                name: "version",
                table: "student_paper_versions");

            // Any stored public assessment tokens are lost when this migration is reverted.
            migrationBuilder.DropColumn(
                name: "public_assess_token",
                table: "student_papers");
        }
    }
}
