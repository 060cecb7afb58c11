using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261010084000_AssessSittingCodeSettingsAndResultsRelease")]
    public partial class AssessSittingCodeSettingsAndResultsRelease : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // CodeStyle, CodeLength and CodeGuessLimit are NOT NULL, so rows already in
            // AssessSittings need a value the moment the column appears; the default supplies it.
            // CodeStyle holds at most 10 characters.
            migrationBuilder.AddColumn<string>(
                name: "CodeStyle",
                table: "AssessSittings",
                type: "character varying(10)",
                maxLength: 10,
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddColumn<int>(
                name: "CodeLength",
                table: "AssessSittings",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "CodeGuessLimit",
                table: "AssessSittings",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // ResultsReleaseAt is nullable, so existing sittings get null and need no default. For
            // the same reason it is absent from the call below.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "ResultsReleaseAt",
                table: "AssessSittings",
                type: "timestamp with time zone",
                nullable: true);

            // Runs after all four AddColumn calls because it names columns that must already
            // exist. It lists exactly the three NOT NULL columns that were added with a default.
            migrationBuilder.DropBackfillDefaults("AssessSittings", "CodeGuessLimit", "CodeLength", "CodeStyle");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns discards their values. Running Up again brings the columns
            // back with defaults, not the old data.
            migrationBuilder.DropColumn(
                name: "CodeStyle",
                table: "AssessSittings");

            migrationBuilder.DropColumn(
                name: "CodeLength",
                table: "AssessSittings");

            migrationBuilder.DropColumn(
                name: "CodeGuessLimit",
                table: "AssessSittings");

            migrationBuilder.DropColumn(
                name: "ResultsReleaseAt",
                table: "AssessSittings");
        }
    }
}
