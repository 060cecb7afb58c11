/*
 * Adds an expense-tracking switch to the schema: a non-null boolean on Plans that starts false for
 * every existing plan, plus nullable boolean override columns on Schools and
 * SchoolOnboardingRequests. Down drops all three columns again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <summary>
    /// AddExpenseTrackingFeatureGate.
    /// Gates the expense-tracking feature.
    /// Plan gets ExpenseTrackingEnabled (default FALSE -> existing plans keep behavior).
    /// School + onboarding get nullable overrides.
    /// </summary>
    [DbContext(typeof(AppDbContext))]
    [Migration("20260917224846_AddExpenseTrackingFeatureGate")]
    public partial class AddExpenseTrackingFeatureGate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable with no default, so existing school rows get NULL, keeping "no override"
            // distinct from an explicit true or false.
            migrationBuilder.AddColumn<bool>(
                name: "ExpenseTrackingEnabledOverride",
                table: "Schools",
                type: "boolean",
                nullable: true);

            // Existing onboarding requests likewise start at NULL.
            migrationBuilder.AddColumn<bool>(
                name: "ExpenseTrackingEnabledOverride",
                table: "SchoolOnboardingRequests",
                type: "boolean",
                nullable: true);

            // A non-null column needs a value for rows already in Plans; defaultValue false fills
            // each existing plan with false.
            migrationBuilder.AddColumn<bool>(
                name: "ExpenseTrackingEnabled",
                table: "Plans",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Must run after the AddColumn above, since it targets the
            // Plans.ExpenseTrackingEnabled column that only exists from that step.
            migrationBuilder.DropBackfillDefaults("Plans", "ExpenseTrackingEnabled");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards any stored override values; running Up again recreates them as
            // NULL.
            migrationBuilder.DropColumn(
                name: "ExpenseTrackingEnabledOverride",
                table: "Schools");

            migrationBuilder.DropColumn(
                name: "ExpenseTrackingEnabledOverride",
                table: "SchoolOnboardingRequests");

            // Plan settings are lost here too and come back as false; these three drops do not
            // depend on one another's order.
            migrationBuilder.DropColumn(
                name: "ExpenseTrackingEnabled",
                table: "Plans");
        }
    }
}
