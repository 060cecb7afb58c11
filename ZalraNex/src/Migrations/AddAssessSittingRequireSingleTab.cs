/*
 * Adds a required boolean RequireSingleTab column to the AssessSittings table, and Down removes it
 * again. Up first adds the column with a false default, then calls DropBackfillDefaults for the
 * same table and column.
 */
#nullable disable
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261008154647_AddAssessSittingRequireSingleTab")]
    public partial class AddAssessSittingRequireSingleTab : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Without the false default, existing rows would have no value for this non-null
            // column.
            migrationBuilder.AddColumn<bool>(
                name: "RequireSingleTab",
                table: "AssessSittings",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // This runs after AddColumn, so existing rows already hold false by then.
            migrationBuilder.DropBackfillDefaults("AssessSittings", "RequireSingleTab");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column loses any stored flags. Running Up again sets every row back to
            // false.
            migrationBuilder.DropColumn(
                name: "RequireSingleTab",
                table: "AssessSittings");
        }
    }
}
