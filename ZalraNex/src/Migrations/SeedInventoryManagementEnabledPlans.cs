/*
 * Sets the InventoryManagementEnabled flag on the Pro and Enterprise rows of the Plans table when
 * applied, and clears it on the same rows when rolled back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260918190751_SeedInventoryManagementEnabledPlans")]
    public partial class SeedInventoryManagementEnabledPlans : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only rows whose Code is exactly Pro or Enterprise change; if none exist, the update
            // touches zero rows without error.
            migrationBuilder.Sql("""
UPDATE "Plans"
SET "InventoryManagementEnabled" = TRUE
WHERE "Code" IN ('Pro', 'Enterprise');
""");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Writes FALSE to those rows whatever value they held before Up ran.
            migrationBuilder.Sql("""
UPDATE "Plans"
SET "InventoryManagementEnabled" = FALSE
WHERE "Code" IN ('Pro', 'Enterprise');
""");
        }
    }
}
