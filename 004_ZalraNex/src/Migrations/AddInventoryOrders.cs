using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddInventoryOrders : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverts the stock orders and sale listing change. The orders table goes first, so
            // nothing that depends on it remains when the variant columns are dropped.
            migrationBuilder.DropTable(
                name: "InventoryOrders");

            // The index covers IsListedForSale, so it is removed before that column.
            migrationBuilder.DropIndex(
                name: "IX_InventoryItemVariants_IsListedForSale",
                table: "InventoryItemVariants");

            migrationBuilder.DropCheckConstraint(
                name: "CK_InventoryItemVariants_QuantityNotNegative",
                table: "InventoryItemVariants");

            migrationBuilder.DropColumn(
                name: "IsListedForSale",
                table: "InventoryItemVariants");

            migrationBuilder.DropColumn(
                name: "SalePriceMinor",
                table: "InventoryItemVariants");
        }
    }
}
