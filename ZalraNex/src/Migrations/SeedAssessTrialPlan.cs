/*
 * Seeds a free trial plan into the PostgreSQL AssessPlans table and removes it again on rollback.
 * Up's insert is guarded, so rerunning it or having an active trial plan already present adds no
 * second row.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261006095730_SeedAssessTrialPlan")]
    public partial class SeedAssessTrialPlan : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // INSERT ... SELECT with WHERE NOT EXISTS yields zero rows when an active Trial-kind
            // plan exists. Otherwise one row is added with NULL prices and AI credits, limits of
            // 50 candidates per sitting, 1 staff user, 2 papers and 10 sittings, and printed slips
            // as the only enabled feature flag.
            migrationBuilder.Sql("""
                INSERT INTO "AssessPlans" (
                    "Id", "Code", "Name", "Description", "Kind", "AmountMajor", "AnnualAmountMajor",
                    "IncludedSeatsPerMonth", "OveragePerSeatMajor",
                    "MaxCandidatesPerSitting", "MaxStaffUsers", "MaxPapers", "MaxSittings",
                    "LogoEnabled", "CustomColourEnabled", "PrintedSlipsEnabled", "ExcelExportEnabled", "PaperScoreGridEnabled",
                    "AiMonthlyCredits", "AvailableFeaturesJson", "NotAvailableFeaturesJson",
                    "IsActive", "IsPublic", "SortOrder", "IsHighlighted", "BadgeText", "CreatedAt")
                SELECT
                    gen_random_uuid(), 'trial', 'Free Trial', 'Try Renvovex Assess before you pay.', 'Trial', NULL, NULL,
                    0, NULL,
                    50, 1, 2, 10,
                    FALSE, FALSE, TRUE, FALSE, FALSE,
                    NULL, '["2 papers","10 sittings","Printed seat slips","Instant scoring"]', '["Logo and colours","Excel export"]',
                    TRUE, TRUE, 0, FALSE, NULL, now()
                WHERE NOT EXISTS (SELECT 1 FROM "AssessPlans" WHERE "Kind" = 'Trial' AND "IsActive");
                """);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Matches on Code rather than Kind, so every row whose Code is 'trial' is deleted.
            migrationBuilder.Sql("DELETE FROM \"AssessPlans\" WHERE \"Code\" = 'trial';");
        }
    }
}
