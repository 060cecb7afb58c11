/*
 * Adds a nullable integer column ExpiryNoticeDays to the AssessSeatPackPurchases table, and Down
 * removes it again so the migration can be rolled back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("InconsistentNaming", "IDE1006:Naming Styles", Justification = "Auto-generated migration name.")]
    [DbContext(typeof(AppDbContext))]
    [Migration("20261020131447_AssessSeatPackExpiryNotice")]
    public partial class AssessSeatPackExpiryNotice : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable and has no default, rows that already exist get null
            // and the migration does not need to backfill any value.
            migrationBuilder.AddColumn<int>(
                name: "ExpiryNoticeDays",
                table: "AssessSeatPackPurchases",
                type: "integer",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored notice-day value, so a rollback cannot be
            // reversed without losing that data.
            migrationBuilder.DropColumn(
                name: "ExpiryNoticeDays",
                table: "AssessSeatPackPurchases");
        }
    }
}
