/*
 * Entity Framework Core migration that uses raw SQL to turn AI drafting on for plans coded 'Pro'
 * or 'Enterprise'; Down turns it off for those same plans.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260920113508_SeedProAndEnterprisePlanAiDraftingEnabled")]
    public partial class SeedProAndEnterprisePlanAiDraftingEnabled : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only rows whose Code exactly equals 'Pro' or 'Enterprise' change; other plans keep
            // their value, and if no row matches, the update changes nothing without failing.
            migrationBuilder.Sql(
                """
                UPDATE "Plans"
                SET "AiDraftingEnabled" = TRUE
                WHERE "Code" IN ('Pro', 'Enterprise');
                """);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Writes FALSE for both plans, whatever value they held before Up ran.
            migrationBuilder.Sql(
                """
                UPDATE "Plans"
                SET "AiDraftingEnabled" = FALSE
                WHERE "Code" IN ('Pro', 'Enterprise');
                """);
        }
    }
}
