using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260918104842_SeedEnterprisePlanExpenseTrackingEnabled")]
    public partial class SeedEnterprisePlanExpenseTrackingEnabled : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Adds one entitlement row for plan 4 and feature 1 with Value "true"; if a row with
            // the same plan and feature pair already exists, the insert fails on the key and the
            // migration stops.
            migrationBuilder.InsertData(
                table: "CatalogPlanFeatureEntitlements",
                columns: new[] { "CatalogPlanID", "CatalogPlanFeatureID", "IsDeleted", "Value" },
                values: new object[] { 4, 1L, false, "true" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Removes the row by the same plan and feature pair that Up inserted, so both values
            // must stay in step with Up.
            migrationBuilder.DeleteData(
                table: "CatalogPlanFeatureEntitlements",
                keyColumns: new[] { "CatalogPlanID", "CatalogPlanFeatureID" },
                keyValues: new object[] { 4, 1L });
        }
    }
}
