using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    public partial class AddInventoryCatalogue : Migration
    {
        /// <summary>
        /// Reverting discards every stored catalogue row, and running Up again recreates only empty
        /// tables.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "InventoryItemVariants");

            migrationBuilder.DropTable(
                name: "InventoryItems");

            migrationBuilder.DropTable(
                name: "InventoryCategories");

            // Dropping these switch columns loses each school's, request's and plan's setting, and
            // reapplying the migration does not restore those values.
            migrationBuilder.DropColumn(
                name: "InventoryManagementEnabledOverride",
                table: "Schools");

            migrationBuilder.DropColumn(
                name: "InventoryManagementEnabledOverride",
                table: "SchoolOnboardingRequests");

            migrationBuilder.DropColumn(
                name: "InventoryManagementEnabled",
                table: "Plans");
        }
    }
}
