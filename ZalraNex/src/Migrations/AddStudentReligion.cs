using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260907160754_AddStudentReligion")]
    public partial class AddStudentReligion : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing students get null. PostgreSQL rejects values
            // longer than 50 characters.
            migrationBuilder.AddColumn<string>(
                name: "Religion",
                table: "Students",
                type: "character varying(50)",
                maxLength: 50,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back loses every stored religion value.
            migrationBuilder.DropColumn(
                name: "Religion",
                table: "Students");
        }
    }
}
