/*
 * Turns on WhatsApp notifications for every Plans row whose Code is 'Pro', and turns them off
 * again when the migration is rolled back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260926170526_SeedProPlanWhatsAppNotificationsEnabled")]
    public partial class SeedProPlanWhatsAppNotificationsEnabled : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Double-quoted identifiers keep the exact casing of the table and column names, and
            // the WHERE clause leaves plans with other codes unchanged.
            migrationBuilder.Sql(@"UPDATE ""Plans""
SET ""WhatsAppNotificationsEnabled"" = TRUE
WHERE ""Code"" = 'Pro';");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This writes FALSE rather than restoring earlier values, so Pro rows that were
            // already enabled before Up end up disabled after rollback.
            migrationBuilder.Sql(@"UPDATE ""Plans""
SET ""WhatsAppNotificationsEnabled"" = FALSE
WHERE ""Code"" = 'Pro';");
        }
    }
}
