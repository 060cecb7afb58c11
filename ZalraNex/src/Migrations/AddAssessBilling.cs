/*
 * Adds billing columns to the Invoices and AssessOrganizations tables as an Entity Framework Core
 * migration on PostgreSQL column types, then gives a 30-day trial end to approved
 * subscription-billed organizations that lack one. Down removes the same eight columns, so any
 * data written to them is lost on rollback.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <summary>
    /// The migration ID sorts this class among the context's other migrations, and EF Core applies
    /// them in that order.
    /// </summary>
    [DbContext(typeof(AppDbContext))]
    [Migration("20261007155117_AddAssessBilling")]
    public class AddAssessBilling : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // All three Invoices columns are nullable, so existing invoices stay valid with no
            // value; no foreign key or index is created for the two uuid columns.
            migrationBuilder.AddColumn<string>(
                name: "AssessCycle",
                table: "Invoices",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "AssessOrganizationId",
                table: "Invoices",
                type: "uuid",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "AssessPlanId",
                table: "Invoices",
                type: "uuid",
                nullable: true);

            // The varchar(20) limit makes PostgreSQL reject longer values on write.
            migrationBuilder.AddColumn<string>(
                name: "BillingCycle",
                table: "AssessOrganizations",
                type: "character varying(20)",
                maxLength: 20,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "BillingNoticeSent",
                table: "AssessOrganizations",
                type: "character varying(20)",
                maxLength: 20,
                nullable: true);

            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "PeriodEndsAt",
                table: "AssessOrganizations",
                type: "timestamp with time zone",
                nullable: true);

            // This column is non-nullable, so the "Trial" default is what fills it on rows that
            // already exist; without a default, adding it to a non-empty table would fail.
            migrationBuilder.AddColumn<string>(
                name: "SubscriptionStatus",
                table: "AssessOrganizations",
                type: "character varying(20)",
                maxLength: 20,
                nullable: false,
                defaultValue: "Trial");

            // The SQL below sets this to now() plus 30 days, measured from the transaction in
            // which the migration runs: run at noon, every matched row ends 30 days later at noon.
            // The IS NULL filter keeps any date already present.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "TrialEndsAt",
                table: "AssessOrganizations",
                type: "timestamp with time zone",
                nullable: true);

            // Триал на 30 дней для уже одобренных организаций без даты окончания триала.
            migrationBuilder.Sql(
                """
                UPDATE "AssessOrganizations"
                SET "TrialEndsAt" = now() + interval '30 days'
                WHERE "Status" = 'Approved' AND "BillingSource" = 'AssessSubscription' AND "TrialEndsAt" IS NULL;
                """);

            // Runs last, after the SubscriptionStatus column and its default exist and the trial
            // update has finished.
            migrationBuilder.DropBackfillDefaults("AssessOrganizations", "SubscriptionStatus");
        }

        /// <summary>
        /// The drops are independent, so their order does not matter.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "AssessCycle",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "AssessOrganizationId",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "AssessPlanId",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "BillingCycle",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "BillingNoticeSent",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "PeriodEndsAt",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "SubscriptionStatus",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "TrialEndsAt",
                table: "AssessOrganizations");
        }
    }
}
