/*
 * EF Core migration that turns on LearningManagementEnabled for the Plans rows whose Code is Pro
 * or Enterprise, and turns it off for the same rows on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261005211628_SeedProAndEnterprisePlanLearningManagementEnabled")]
    public partial class SeedProAndEnterprisePlanLearningManagementEnabled : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only rows with these two exact codes are updated; other plans keep their value, and
            // if no row matches, nothing changes.
            migrationBuilder.Sql("""
                UPDATE "Plans"
                SET "LearningManagementEnabled" = TRUE
                WHERE "Code" IN ('Pro', 'Enterprise');
                """);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This sets FALSE rather than restoring earlier values, so a matching plan that was
            // already enabled before Up ends up disabled after rollback.
            migrationBuilder.Sql("""
                UPDATE "Plans"
                SET "LearningManagementEnabled" = FALSE
                WHERE "Code" IN ('Pro', 'Enterprise');
                """);
        }
    }
}
