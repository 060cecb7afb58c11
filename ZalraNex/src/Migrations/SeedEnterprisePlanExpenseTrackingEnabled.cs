/*
 * Migration that turns on ExpenseTrackingEnabled for Plans rows whose Code is 'Enterprise', and
 * turns it off on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20260918104842_SeedEnterprisePlanExpenseTrackingEnabled")]
public partial class SeedEnterprisePlanExpenseTrackingEnabled : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Updates every row matching 'Enterprise'. If no row matches, nothing changes and the
        // migration still succeeds.
        migrationBuilder.Sql("UPDATE \"Plans\"\r\nSET \"ExpenseTrackingEnabled\" = TRUE\r\nWHERE \"Code\" = 'Enterprise';");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Writes FALSE rather than the earlier value, so a flag already true before Up ends false
        // after rollback.
        migrationBuilder.Sql("UPDATE \"Plans\"\r\nSET \"ExpenseTrackingEnabled\" = FALSE\r\nWHERE \"Code\" = 'Enterprise';");
    }
}
