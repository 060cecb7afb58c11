/*
 * Migration that enables expense tracking for the plan row whose Code is 'Pro' with raw SQL, and
 * disables it on rollback; other plans are untouched.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260917224907_SeedProPlanExpenseTrackingEnabled")]
    public partial class SeedProPlanExpenseTrackingEnabled : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Double quotes keep the mixed-case table and column names exact; if no row has Code
            // 'Pro', the update matches nothing and succeeds.
            migrationBuilder.Sql(
                """
                UPDATE "Plans"
                SET "ExpenseTrackingEnabled" = TRUE
                WHERE "Code" = 'Pro';
                """);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rollback writes FALSE rather than the earlier value, so a Pro row already enabled
            // before Up ends up disabled.
            migrationBuilder.Sql(
                """
                UPDATE "Plans"
                SET "ExpenseTrackingEnabled" = FALSE
                WHERE "Code" = 'Pro';
                """);
        }
    }
}
