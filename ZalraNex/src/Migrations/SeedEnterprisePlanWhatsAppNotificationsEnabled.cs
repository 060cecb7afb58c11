/*
 * Sets the WhatsApp notifications flag to true on the plan rows whose Code is Enterprise, and its
 * Down step sets it back to false. EF Core runs Up when this migration is applied to the database
 * of AppDbContext and Down when it is reverted.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260926170643_SeedEnterprisePlanWhatsAppNotificationsEnabled")]
    public partial class SeedEnterprisePlanWhatsAppNotificationsEnabled : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only rows whose Code exactly matches 'Enterprise' change; if none match, the
            // statement succeeds without effect.
            migrationBuilder.Sql(
                """
                UPDATE "Plans"
                SET "WhatsAppNotificationsEnabled" = TRUE
                WHERE "Code" = 'Enterprise';
                """
            );
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down writes FALSE rather than restoring the earlier value, so reverting leaves the
            // flag false even if it was true before Up ran.
            migrationBuilder.Sql(
                """
                UPDATE "Plans"
                SET "WhatsAppNotificationsEnabled" = FALSE
                WHERE "Code" = 'Enterprise';
                """
            );
        }
    }
}
