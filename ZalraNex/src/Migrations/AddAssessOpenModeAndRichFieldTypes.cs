#pragma warning disable CS8981
#nullable disable
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261008090000_AddAssessOpenModeAndRichFieldTypes")]
    public partial class AddAssessOpenModeAndRichFieldTypes : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing sittings are filled with the default so the column can be NOT NULL; new
            // values are limited to 20 characters.
            migrationBuilder.AddColumn<string>(
                name: "AccessMode",
                table: "AssessSittings",
                type: "character varying(20)",
                maxLength: 20,
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddColumn<string>(
                name: "HelpText",
                table: "AssessSittingFields",
                type: "character varying(300)",
                maxLength: 300,
                nullable: true);

            // numeric(18,4) keeps 14 digits before the point and 4 after, so a bound can reach
            // 99999999999999.9999; further decimals are rounded.
            migrationBuilder.AddColumn<decimal>(
                name: "MinNumber",
                table: "AssessSittingFields",
                type: "numeric(18,4)",
                precision: 18,
                scale: 4,
                nullable: true);

            // Uses the same precision and scale as MinNumber, so both bounds are stored with the
            // same rounding.
            migrationBuilder.AddColumn<decimal>(
                name: "MaxNumber",
                table: "AssessSittingFields",
                type: "numeric(18,4)",
                precision: 18,
                scale: 4,
                nullable: true);

            // Placed after the AccessMode column is added, since it names that column.
            migrationBuilder.DropBackfillDefaults("AssessSittings", "AccessMode");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "AccessMode",
                table: "AssessSittings");

            migrationBuilder.DropColumn(
                name: "HelpText",
                table: "AssessSittingFields");

            migrationBuilder.DropColumn(
                name: "MinNumber",
                table: "AssessSittingFields");

            migrationBuilder.DropColumn(
                name: "MaxNumber",
                table: "AssessSittingFields");
        }
    }
}
