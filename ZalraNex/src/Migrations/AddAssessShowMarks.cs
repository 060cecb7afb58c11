/*
 * Adds a required boolean ShowMarks column to the AssessSittings table, and removes it again on
 * rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261008203904_AddAssessShowMarks")]
    public partial class AddAssessShowMarks : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows get true, because a non-nullable column needs a value for rows that
            // are already present.
            migrationBuilder.AddColumn<bool>(
                name: "ShowMarks",
                table: "AssessSittings",
                type: "boolean",
                nullable: false,
                defaultValue: true);

            // Must run after AddColumn, because it names the ShowMarks column.
            migrationBuilder.DropBackfillDefaults("AssessSittings", "ShowMarks");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Every stored ShowMarks value is lost here, so applying Up again sets all rows back
            // to true.
            migrationBuilder.DropColumn(
                name: "ShowMarks",
                table: "AssessSittings");
        }
    }
}
