/*
 * Moves the payroll flag between plan rows: Up clears PayrollEnabled for Code 'Pro' and sets it
 * for 'Enterprise', and Down does the reverse.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260918104255_MovePayrollEnabledFromProToEnterprise")]
    public partial class MovePayrollEnabledFromProToEnterprise : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only existing rows whose Code matches change; if no row has a given Code, that
            // UPDATE affects nothing.
            migrationBuilder.Sql(@"UPDATE ""Plans""
SET ""PayrollEnabled"" = FALSE
WHERE ""Code"" = 'Pro';

UPDATE ""Plans""
SET ""PayrollEnabled"" = TRUE
WHERE ""Code"" = 'Enterprise';");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Restores fixed values, not whatever the rows held before Up ran.
            migrationBuilder.Sql(@"UPDATE ""Plans""
SET ""PayrollEnabled"" = TRUE
WHERE ""Code"" = 'Pro';

UPDATE ""Plans""
SET ""PayrollEnabled"" = FALSE
WHERE ""Code"" = 'Enterprise';");
        }
    }
}
