/*
 * Backfills the code settings of AssessSittings rows with raw SQL updates; each statement changes
 * only the rows that fail its own test, so their order does not matter.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

namespace ZalraNex.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20261010084346_BackfillAssessSittingCodeSettings")]
/// <summary>Raises sittings' code-settings fields that fall below their minimums.</summary>
public partial class BackfillAssessSittingCodeSettings : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.Sql("UPDATE \"AssessSittings\" SET \"CodeLength\" = 4 WHERE \"CodeLength\" < 4;");
        // Only an empty string matches; a NULL style is left as it is, because NULL = '' is not
        // true in SQL.
        migrationBuilder.Sql("UPDATE \"AssessSittings\" SET \"CodeStyle\" = 'Digits' WHERE \"CodeStyle\" = '';");
        // Limits below 3 jump to 10, not to 3: a limit of 2 becomes 10, while 3 stays 3.
        migrationBuilder.Sql("UPDATE \"AssessSittings\" SET \"CodeGuessLimit\" = 10 WHERE \"CodeGuessLimit\" < 3;");
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // One-way data fix.
    }
}
