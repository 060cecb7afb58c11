using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

namespace ZalraNex.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20261005211628_SeedProAndEnterprisePlanLearningManagementEnabled")]
public partial class SeedProAndEnterprisePlanLearningManagementEnabled : Microsoft.EntityFrameworkCore.Migrations.Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The column name is double-quoted because PostgreSQL folds unquoted identifiers to
        // lowercase, which would miss the camelCase column. Plans of other types are left
        // untouched.
        migrationBuilder.Sql(@"
            UPDATE plan
            SET ""learningManagementEnabled"" = true
            WHERE type IN ('PRO', 'ENTERPRISE');
        ");
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Rollback sets false for both tiers even if either was already true before Up ran.
        migrationBuilder.Sql(@"
            UPDATE plan
            SET ""learningManagementEnabled"" = false
            WHERE type IN ('PRO', 'ENTERPRISE');
        ");
    }
}
