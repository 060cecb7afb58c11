/*
 * Adds two columns in Up, a required boolean AllowResume on AssessSittings and an optional text
 * BrandColor on AssessOrganizations, then calls DropBackfillDefaults for AllowResume; Down drops
 * both columns.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261009233155_AssessBrandColorAndResume")]
    public partial class AssessBrandColorAndResume : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-null, the false default gives every existing sitting a
            // value, so the add succeeds on a table that already has rows.
            migrationBuilder.AddColumn<bool>(
                name: "AllowResume",
                table: "AssessSittings",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Nullable, so existing organizations simply get null and no default is needed.
            migrationBuilder.AddColumn<string>(
                name: "BrandColor",
                table: "AssessOrganizations",
                type: "text",
                nullable: true);

            // Must come after the AllowResume AddColumn so the named column exists when this runs.
            migrationBuilder.DropBackfillDefaults("AssessSittings", "AllowResume");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards stored values, so rolling back loses every sitting's resume
            // setting.
            migrationBuilder.DropColumn(
                name: "AllowResume",
                table: "AssessSittings");

            // Independent of the other column, so the two drops can run in either order.
            migrationBuilder.DropColumn(
                name: "BrandColor",
                table: "AssessOrganizations");
        }
    }
}
