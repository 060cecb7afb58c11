/*
 * Adds a non-null boolean DefaultRequireSingleTab column to AssessOrganizations on upgrade and
 * removes it on downgrade; Up calls DropBackfillDefaults on that column right after creating it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261008161614_AddAssessOrgDefaultRequireSingleTab")]
    public partial class AddAssessOrgDefaultRequireSingleTab : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so the false default fills every existing row when the
            // column is created.
            migrationBuilder.AddColumn<bool>(
                name: "DefaultRequireSingleTab",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Must follow AddColumn, since it names the new column.
            migrationBuilder.DropBackfillDefaults("AssessOrganizations", "DefaultRequireSingleTab");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards all stored values; a later upgrade resets every row to false.
            migrationBuilder.DropColumn(
                name: "DefaultRequireSingleTab",
                table: "AssessOrganizations");
        }
    }
}
