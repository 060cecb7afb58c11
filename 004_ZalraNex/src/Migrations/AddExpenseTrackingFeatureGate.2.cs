using System.Collections.Generic;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using RalleTo.Models;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations;

/// <inheritdoc />
[DbContext(typeof(AppDbContext))]
[Migration("20260917224846_AddExpenseTrackingFeatureGate")]
public partial class AddExpenseTrackingFeatureGate : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Plan 8 gets the expense-tracking switch turned off, and its other three switches stay
        // false. UpdateData replaces the whole FeaturesJson value, so every switch the plan should
        // keep has to be listed again here.
        migrationBuilder.UpdateData(
            table: "subscription_plans",
            keyColumn: "Id",
            keyValue: 8,
            column: "FeaturesJson",
            value: FeatureFlagCodec.Encode(new List<KeyValuePair<string, bool>>
            {
                new(FeatureCodes.ExpenseTracking, false),
                new(FeatureCodes.EmailIntegration, false),
                new(FeatureCodes.Ocr, false),
                new(FeatureCodes.ApiAccess, false)
            }));

        // Plan 9 gets expense tracking turned on. Email integration and API access stay on and OCR
        // stays off, copied from this row's list in Down.
        migrationBuilder.UpdateData(
            table: "subscription_plans",
            keyColumn: "Id",
            keyValue: 9,
            column: "FeaturesJson",
            value: FeatureFlagCodec.Encode(new List<KeyValuePair<string, bool>>
            {
                new(FeatureCodes.ExpenseTracking, true),
                new(FeatureCodes.EmailIntegration, true),
                new(FeatureCodes.Ocr, false),
                new(FeatureCodes.ApiAccess, true)
            }));

        // Plan 10 has every switch on, expense tracking included.
        migrationBuilder.UpdateData(
            table: "subscription_plans",
            keyColumn: "Id",
            keyValue: 10,
            column: "FeaturesJson",
            value: FeatureFlagCodec.Encode(new List<KeyValuePair<string, bool>>
            {
                new(FeatureCodes.ExpenseTracking, true),
                new(FeatureCodes.EmailIntegration, true),
                new(FeatureCodes.Ocr, true),
                new(FeatureCodes.ApiAccess, true)
            }));
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Down writes back the three-switch lists without ExpenseTracking, which removes the key
        // from each plan. These lists must match the values that stood before Up ran. Otherwise a
        // rollback would also change the other switches.
        migrationBuilder.UpdateData(
            table: "subscription_plans",
            keyColumn: "Id",
            keyValue: 8,
            column: "FeaturesJson",
            value: FeatureFlagCodec.Encode(new List<KeyValuePair<string, bool>>
            {
                new(FeatureCodes.EmailIntegration, false),
                new(FeatureCodes.Ocr, false),
                new(FeatureCodes.ApiAccess, false)
            }));

        // These are the same values as plan 9 in Up, minus the expense-tracking entry.
        migrationBuilder.UpdateData(
            table: "subscription_plans",
            keyColumn: "Id",
            keyValue: 9,
            column: "FeaturesJson",
            value: FeatureFlagCodec.Encode(new List<KeyValuePair<string, bool>>
            {
                new(FeatureCodes.EmailIntegration, true),
                new(FeatureCodes.Ocr, false),
                new(FeatureCodes.ApiAccess, true)
            }));

        migrationBuilder.UpdateData(
            table: "subscription_plans",
            keyColumn: "Id",
            keyValue: 10,
            column: "FeaturesJson",
            value: FeatureFlagCodec.Encode(new List<KeyValuePair<string, bool>>
            {
                new(FeatureCodes.EmailIntegration, true),
                new(FeatureCodes.Ocr, true),
                new(FeatureCodes.ApiAccess, true)
            }));
    }
}
