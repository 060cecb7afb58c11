using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZenbeZo.Core.Migrations
{
    /// <inheritdoc />
    public partial class LiteStoresAndTime : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Keep this drop order. Tables that may hold references to others are dropped first,
            // so each table is gone before any table listed after it that it could point to.
            migrationBuilder.DropTable(
                name: "InventoryDispersalRecords");

            migrationBuilder.DropTable(
                name: "InventoryOrders");

            migrationBuilder.DropTable(
                name: "InventoryStockAdjustments");

            migrationBuilder.DropTable(
                name: "TimetableSlots");

            migrationBuilder.DropTable(
                name: "AdmissionApplications");

            migrationBuilder.DropTable(
                name: "InventoryItemVariants");

            migrationBuilder.DropTable(
                name: "TimetablePeriods");

            migrationBuilder.DropTable(
                name: "AdmissionFormPayments");

            migrationBuilder.DropTable(
                name: "InventoryItems");

            // Categories are dropped last because every other inventory table listed above may
            // depend on them.
            migrationBuilder.DropTable(
                name: "InventoryCategories");
        }
    }
}
