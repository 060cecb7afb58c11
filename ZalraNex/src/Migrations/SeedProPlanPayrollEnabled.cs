using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <summary>
    /// Sets <c>PayrollEnabled = true</c> on the Pro plan.
    ///
    /// This is a pure DATA migration: no schema DDL, only a one-row UPDATE
    /// issued as raw SQL via <c>migrationBuilder.Sql</c>.
    ///
    /// Idempotent: re-running is a no-op on an already-true row. The Down()
    /// sets the row back to false.
    /// </summary>
    [DbContext(typeof(AppDbContext))]
    [Migration("20260917171548_SeedProPlanPayrollEnabled")]
    public partial class SeedProPlanPayrollEnabled : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Matches on the plan's Code rather than a generated key, so the same step applies in
            // every database. If no row has Code 'Pro', the UPDATE touches zero rows and still
            // succeeds.
            migrationBuilder.Sql(
                "UPDATE \"Plans\"\r\n" +
                "SET \"PayrollEnabled\" = TRUE\r\n" +
                "WHERE \"Code\" = 'Pro';");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Always writes FALSE, not the value held before Up ran, so rolling back also clears a
            // flag that was already true.
            migrationBuilder.Sql(
                "UPDATE \"Plans\"\r\n" +
                "SET \"PayrollEnabled\" = FALSE\r\n" +
                "WHERE \"Code\" = 'Pro';");
        }
    }
}
