using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261010075903_AssessOrganizationFeatureOverrides")]
    public partial class AssessOrganizationFeatureOverrides : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder mb)
        {
            // -------------------------------- alter columns --------------------------------

            mb.AlterColumn<decimal>(
                name: "monthly_fee_budget_usd", schema: "tenant", table: "organization_feature_overrides",
                type: "numeric(10,4)", nullable: true,
                oldClrType: typeof(decimal), oldType: "numeric(10,4)");

            // The unlimited marker changes from -1 to NULL. This step only relaxes the constraint
            // and does not rewrite existing -1 rows. Readers of this column must therefore treat
            // NULL as unlimited, and must keep handling -1 for as long as old rows may still hold
            // it.
            mb.AlterColumn<int>(
                name: "effective_limit", schema: "tenant", table: "organization_feature_overrides",
                type: "integer", nullable: true, comment: "Pre-computed absolute limit. NULL = unlimited.",
                oldClrType: typeof(int), oldType: "integer", oldComment: "Pre-computed absolute limit. -1 = unlimited.");

            // -------------------------------- create tables --------------------------------

            mb.CreateTable(
                name: "organization_assessments",
                schema: "tenant",
                columns: table => new
                {
                    organization_id = table.Column<Guid>(type: "uuid", nullable: false, comment: "FK -> public.organizations.id"),
                    last_assessed_at = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false, comment: "UTC timestamp of last assessment."),
                    ai_call_count_using_trial = table.Column<int>(type: "integer", nullable: false),
                    ai_call_count_using_payplan = table.Column<int>(type: "integer", nullable: false),
                    total_ai_cost_accumulated = table.Column<decimal>(type: "numeric(10,6)", nullable: false),
                    final_organization_status = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    // Keying on organization_id alone allows at most one row per organization.
                    // Each assessment overwrites the previous one, so no history is kept.
                    table.PrimaryKey("PK_organization_assessments", x => x.organization_id);
                    // Cascade delete removes the assessment row together with its organization.
                    // Without it, deleting an organization that has been assessed would be
                    // refused.
                    table.ForeignKey(
                        name: "FK_organization_assessments_organizations_organization_id", column: x => x.organization_id,
                        principalSchema: "public", principalTable: "organizations",
                        principalColumn: "id", onDelete: ReferentialAction.Cascade);
                },
                comment: "Daily quota assessment result per org. Upserted by AssessOrganizationQuotaJob.");

            // This table follows the same one-row-per-organization pattern as the daily table, but
            // holds the monthly budget state.
            mb.CreateTable(
                name: "organization_monthly_fee_assessments",
                schema: "tenant",
                columns: table => new
                {
                    organization_id = table.Column<Guid>(type: "uuid", nullable: false, comment: "FK -> public.organizations.id"),
                    pay_plan_reset_at = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false, comment: "UTC timestamp of last assessment."),
                    total_ai_fee_accumulated = table.Column<decimal>(type: "numeric(10,6)", nullable: false),
                    budget_usage_ratio = table.Column<decimal>(type: "numeric(10,6)", nullable: false),
                    should_halt_ai = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    // There is one row per organization, so pay_plan_reset_at and should_halt_ai
                    // describe only the current period.
                    table.PrimaryKey("PK_organization_monthly_fee_assessments", x => x.organization_id);
                    // As with the daily table, the row goes away with its organization.
                    table.ForeignKey(
                        name: "FK_organization_monthly_fee_assessments_organizations_organization_id", column: x => x.organization_id,
                        principalSchema: "public", principalTable: "organizations",
                        principalColumn: "id", onDelete: ReferentialAction.Cascade);
                },
                comment: "Monthly budget fee assessment result per org. Upserted by AssessOrganizationQuotaJob.");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder mb)
        {
            // -------------------------------- drop tables --------------------------------

            mb.DropTable(name: "organization_assessments", schema: "tenant");
            // Both tables reference only public.organizations and not each other, so they can be
            // dropped in either order.
            mb.DropTable(name: "organization_monthly_fee_assessments", schema: "tenant");

            // -------------------------------- revert alter columns --------------------------------

            mb.AlterColumn<decimal>(
                name: "monthly_fee_budget_usd", schema: "tenant", table: "organization_feature_overrides",
                type: "numeric(10,4)", nullable: false, defaultValue: 0m,
                oldClrType: typeof(decimal), oldType: "numeric(10,4)", oldNullable: true);

            // Unlike the budget column above, this revert supplies no default. PostgreSQL refuses
            // SET NOT NULL while any row still holds NULL, so rolling back needs every unlimited
            // row to be non-null first. After the revert, -1 again means unlimited.
            mb.AlterColumn<int>(
                name: "effective_limit", schema: "tenant", table: "organization_feature_overrides",
                type: "integer", nullable: false, comment: "Pre-computed absolute limit. -1 = unlimited.",
                oldClrType: typeof(int), oldType: "integer", oldNullable: true, oldComment: "Pre-computed absolute limit. NULL = unlimited.");
        }
    }
}
