/*
 * Adds a nullable jsonb column ExtraPricesJson to the AssessSeatPacks table, and Down removes it
 * so the migration can be rolled back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261020125634_AssessSeatPackExtraPrices")]
    public partial class AssessSeatPackExtraPrices : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, existing rows get null and need no default value.
            migrationBuilder.AddColumn<string>(
                name: "ExtraPricesJson",
                table: "AssessSeatPacks",
                type: "jsonb",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column deletes any JSON already stored in it.
            migrationBuilder.DropColumn(
                name: "ExtraPricesJson",
                table: "AssessSeatPacks");
        }
    }
}
