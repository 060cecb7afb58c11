using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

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
            // Companies on plan 2 lose payroll and their enable timestamp, so no plan 2 company
            // keeps payroll once plan 2 no longer includes it. Feature lists are stored as one
            // comma-joined string, such as "FILTERS_BASIC,WORK_MAPPING,CERTIFICATE_EMPLOYMENT",
            // and the names contain no quotes.
            migrationBuilder.Sql($"""
                UPDATE "CompanyFeatures"
                SET "PayrollEnabled" = false,
                    "PayrollEnabledAt" = NULL
                WHERE "Plan" = 2;

                UPDATE "Plans"
                SET "Payroll" = false,
                    "Features" = '{(string.Join(",", new[] { "FILTERS_BASIC", "WORK_MAPPING", "CERTIFICATE_EMPLOYMENT" }))}',
                    "Price" = 7.99,
                    "DollarPrice" = 7.99
                WHERE "PlanType" = 2;

                UPDATE "Plans"
                SET "Payroll" = true,
                    "Features" = '{(string.Join(",", new[] { "FILTERS_BASIC", "WORK_MAPPING", "CERTIFICATE_EMPLOYMENT", "CERTIFICATE_INCOME", "GENERICS", "PAYROLL_ENTERPRISE" }))}'
                WHERE "PlanType" = 3;
                """);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Only active plan 2 companies get payroll back, and their enable time becomes the
            // rollback moment in UTC, not the time cleared by Up. Plan prices are not changed
            // here.
            migrationBuilder.Sql($"""
                UPDATE "Plans"
                SET "Features" = '{(string.Join(",", new[] { "FILTERS_BASIC", "WORK_MAPPING", "CERTIFICATE_EMPLOYMENT", "PAYROLL_PRO" }))}',
                    "Payroll" = true
                WHERE "PlanType" = 2;

                UPDATE "CompanyFeatures"
                SET "PayrollEnabled" = true,
                    "PayrollEnabledAt" = now() at time zone 'utc'
                WHERE "Plan" = 2
                  AND "IsActive" = true;

                UPDATE "Plans"
                SET "Payroll" = false,
                    "Features" = '{(string.Join(",", new[] { "FILTERS_BASIC", "WORK_MAPPING", "CERTIFICATE_EMPLOYMENT" }))}'
                WHERE "PlanType" = 3;
                """);
        }
    }
}
