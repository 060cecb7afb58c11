/*
 * Adds four non-nullable flag columns to AssessPlans and four nullable override columns to
 * AssessOrganizations. Raw SQL then sets every flag to true for Paid and Custom plans, and
 * DropBackfillDefaults is called on the four plan columns. The UPDATE must run after the AddColumn
 * calls that create its columns. DropBackfillDefaults must come last, once existing rows already
 * hold their values. Down drops all eight columns.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations
{
    /// <summary>
    /// Sitting settings are now per-plan booleans. Each new plan column is added
    /// switched off, then every existing Paid or Custom plan gets the full set
    /// switched on. The four organisation overrides are nullable and start as
    /// NULL, which means the plan's value is inherited.
    /// </summary>
    [DbContext(typeof(AppDbContext))]
    [Migration("20261010081751_AssessSittingSettingFlags")]
    public partial class AssessSittingSettingFlags : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The false default is what lets a non-nullable column be added to a table that
            // already has rows, since each existing row needs some value at once. Plans whose Kind
            // is neither Paid nor Custom keep this false after the UPDATE below.
            migrationBuilder.AddColumn<bool>(
                name: "CertificatesEnabled",
                table: "AssessPlans",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "QuestionPoolsEnabled",
                table: "AssessPlans",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "ResumeLaterEnabled",
                table: "AssessPlans",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "StrictExamEnabled",
                table: "AssessPlans",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // No default is given, so every existing organisation row gets NULL in each of the
            // four override columns.
            migrationBuilder.AddColumn<bool>(
                name: "CertificatesEnabledOverride",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "QuestionPoolsEnabledOverride",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "ResumeLaterEnabledOverride",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "StrictExamEnabledOverride",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: true);

            // The IN filter is exact: a plan whose Kind is 'Paid' ends with all four flags true,
            // while a plan with any other Kind, or a NULL Kind, keeps all four false. Column names
            // are quoted because they are mixed case.
            migrationBuilder.Sql("""
                UPDATE "AssessPlans"
                SET "StrictExamEnabled" = TRUE, "ResumeLaterEnabled" = TRUE,
                    "CertificatesEnabled" = TRUE, "QuestionPoolsEnabled" = TRUE
                WHERE "Kind" IN ('Paid', 'Custom');
                """);

            // Runs only after the UPDATE, so the backfilled values are already in place when it is
            // reached.
            migrationBuilder.DropBackfillDefaults("AssessPlans", "CertificatesEnabled", "QuestionPoolsEnabled", "ResumeLaterEnabled", "StrictExamEnabled");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards the stored flags and overrides. Re-applying Up rebuilds the
            // plan flags from Kind, but every override starts again as NULL.
            migrationBuilder.DropColumn(name: "CertificatesEnabled", table: "AssessPlans");
            migrationBuilder.DropColumn(name: "QuestionPoolsEnabled", table: "AssessPlans");
            migrationBuilder.DropColumn(name: "ResumeLaterEnabled", table: "AssessPlans");
            migrationBuilder.DropColumn(name: "StrictExamEnabled", table: "AssessPlans");
            migrationBuilder.DropColumn(name: "CertificatesEnabledOverride", table: "AssessOrganizations");
            migrationBuilder.DropColumn(name: "QuestionPoolsEnabledOverride", table: "AssessOrganizations");
            migrationBuilder.DropColumn(name: "ResumeLaterEnabledOverride", table: "AssessOrganizations");
            migrationBuilder.DropColumn(name: "StrictExamEnabledOverride", table: "AssessOrganizations");
        }
    }
}
