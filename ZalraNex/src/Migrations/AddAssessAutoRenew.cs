/*
 * Adds two columns to the AssessOrganizations table, a required boolean AutoRenew and an optional
 * two-decimal price override, and Down drops both again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261007160116_AddAssessAutoRenew")]
    public partial class AddAssessAutoRenew : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, the default of true fills every existing row
            // when the column is added.
            migrationBuilder.AddColumn<bool>(
                name: "AutoRenew",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: false,
                defaultValue: true);

            // Nullable with no default, so existing rows get null; numeric(10,2) holds values up
            // to 99999999.99.
            migrationBuilder.AddColumn<decimal>(
                name: "PriceOverrideMajor",
                table: "AssessOrganizations",
                type: "numeric(10,2)",
                precision: 10,
                scale: 2,
                nullable: true);

            // Runs after AutoRenew exists, so rows are already filled with true.
            migrationBuilder.DropBackfillDefaults("AssessOrganizations", "AutoRenew");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards their stored values, so rolling back does not preserve
            // them.
            migrationBuilder.DropColumn(
                name: "AutoRenew",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "PriceOverrideMajor",
                table: "AssessOrganizations");
        }
    }
}
