using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261002110000_MakeSchoolUserEmailUniquePerSchool")]
    public partial class MakeSchoolUserEmailUniquePerSchool : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The email-only unique index must go first, otherwise the same email could not appear
            // in two schools.
            migrationBuilder.DropIndex(
                name: "IX_SchoolUsers_Email",
                table: "SchoolUsers");

            // SchoolId leads the key, so an email is unique only within one school. For example,
            // one address may exist once in each of two schools.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolUsers_SchoolId_Email",
                table: "SchoolUsers",
                columns: new[] { "SchoolId", "Email" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_SchoolUsers_SchoolId_Email",
                table: "SchoolUsers");

            // Fails if any email is now used in more than one school.
            migrationBuilder.CreateIndex(
                name: "IX_SchoolUsers_Email",
                table: "SchoolUsers",
                column: "Email",
                unique: true);
        }
    }
}
