/*
 * Adds a non-null boolean AllowContact column to AssessSittings and DefaultAllowContact to
 * AssessOrganizations, fills existing rows with false, then passes both columns to
 * DropBackfillDefaults; Down drops the two columns again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261008183424_AddAssessCandidateContact")]
    public partial class AddAssessCandidateContact : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-null and the table may already hold rows, defaultValue
            // gives every existing row a value; false means no existing sitting starts opted in.
            migrationBuilder.AddColumn<bool>(
                name: "AllowContact",
                table: "AssessSittings",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "DefaultAllowContact",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Runs only after both AddColumn calls, once every existing row already holds false.
            migrationBuilder.DropBackfillDefaults("AssessOrganizations", "DefaultAllowContact");
            migrationBuilder.DropBackfillDefaults("AssessSittings", "AllowContact");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any contact choices stored since Up ran.
            migrationBuilder.DropColumn(
                name: "AllowContact",
                table: "AssessSittings");

            migrationBuilder.DropColumn(
                name: "DefaultAllowContact",
                table: "AssessOrganizations");
        }
    }
}
