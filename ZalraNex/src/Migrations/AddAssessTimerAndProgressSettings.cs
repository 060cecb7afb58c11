#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261007222000_AddAssessTimerAndProgressSettings")]
    public partial class AddAssessTimerAndProgressSettings : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-null, so existing sittings need a value. The default fills every
            // existing row with false instead of failing the NOT NULL constraint.
            migrationBuilder.AddColumn<bool>(
                name: "ShowTimer",
                table: "AssessSittings",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "ShowProgressBar",
                table: "AssessSittings",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // This call comes after both AddColumn calls because it names both new columns, and
            // they must exist by then.
            migrationBuilder.DropBackfillDefaults("AssessSittings", "ShowProgressBar", "ShowTimer");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards every stored timer and progress-bar setting.
            migrationBuilder.DropColumn(
                name: "ShowTimer",
                table: "AssessSittings");

            migrationBuilder.DropColumn(
                name: "ShowProgressBar",
                table: "AssessSittings");
        }
    }
}
