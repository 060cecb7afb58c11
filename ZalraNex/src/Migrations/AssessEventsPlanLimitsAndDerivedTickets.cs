/*
 * An EF Core migration for PostgreSQL. Up discards the ticket token column on event registrations,
 * together with its unique index. It then adds event limits to plans, sets the Trial plan's
 * limits, and adds nullable per-organization overrides of those limits. Down drops the six limit
 * columns and rebuilds the token column with new random values before its unique index.
 */
#nullable disable

namespace ZalraNex.Migrations;

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

/// <inheritdoc />
[DbContext(typeof(ZalraNex.Database.AppDbContext))]
[Migration("20261011104626_AssessEventsPlanLimitsAndDerivedTickets")]
public partial class AssessEventsPlanLimitsAndDerivedTickets : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The index is dropped before the column it covers, and the stored token values are lost
        // along with the column.
        migrationBuilder.DropIndex(
            name: "IX_AssessEventRegistrations_TicketToken",
            table: "AssessEventRegistrations");

        migrationBuilder.DropColumn(
            name: "TicketToken",
            table: "AssessEventRegistrations");

        // The column is non-nullable, so existing plan rows need a default, and true gives every
        // current plan events.
        migrationBuilder.AddColumn<bool>(
            name: "EventsEnabled",
            table: "AssessPlans",
            type: "boolean",
            nullable: false,
            defaultValue: true);

        // This column and the next one are nullable, so every existing plan starts at null. Only
        // Trial rows receive values, from the UPDATE below.
        migrationBuilder.AddColumn<int>(
            name: "MaxEvents",
            table: "AssessPlans",
            type: "integer",
            nullable: true);

        migrationBuilder.AddColumn<int>(
            name: "MaxRegistrationsPerEvent",
            table: "AssessPlans",
            type: "integer",
            nullable: true);

        // The trial plan: one event, 50 registrations per event.
        // Backfilled directly on the existing row.
        migrationBuilder.Sql(
            "UPDATE \"AssessPlans\" SET \"MaxEvents\" = 1, \"MaxRegistrationsPerEvent\" = 50 WHERE \"Kind\" = 'Trial';");

        // These override columns are nullable, so each existing organization starts with null in
        // all three.
        migrationBuilder.AddColumn<bool>(
            name: "EventsEnabledOverride",
            table: "AssessOrganizations",
            type: "boolean",
            nullable: true);

        migrationBuilder.AddColumn<int>(
            name: "MaxEventsOverride",
            table: "AssessOrganizations",
            type: "integer",
            nullable: true);

        migrationBuilder.AddColumn<int>(
            name: "MaxRegistrationsPerEventOverride",
            table: "AssessOrganizations",
            type: "integer",
            nullable: true);

        // This runs last in Up, after the EventsEnabled column has been added and filled.
        migrationBuilder.DropBackfillDefaults("AssessPlans", "EventsEnabled");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The column drops undo Up in reverse, and their order among themselves does not matter.
        migrationBuilder.DropColumn(
            name: "EventsEnabled",
            table: "AssessPlans");

        migrationBuilder.DropColumn(
            name: "MaxEvents",
            table: "AssessPlans");

        migrationBuilder.DropColumn(
            name: "MaxRegistrationsPerEvent",
            table: "AssessPlans");

        migrationBuilder.DropColumn(
            name: "EventsEnabledOverride",
            table: "AssessOrganizations");

        migrationBuilder.DropColumn(
            name: "MaxEventsOverride",
            table: "AssessOrganizations");

        migrationBuilder.DropColumn(
            name: "MaxRegistrationsPerEventOverride",
            table: "AssessOrganizations");

        // Every existing registration gets the empty-string default, then a fresh random value
        // below. The deleted token values are not restored.
        migrationBuilder.AddColumn<string>(
            name: "TicketToken",
            table: "AssessEventRegistrations",
            type: "character varying(64)",
            maxLength: 64,
            nullable: false,
            defaultValue: "");

        // Each row's ctid is distinct, so mixing it into md5 gives per-row values. md5 yields 32
        // hex characters, within the 64-character limit.
        migrationBuilder.Sql(
            "UPDATE \"AssessEventRegistrations\" SET \"TicketToken\" = md5(random()::text || ctid::text);");

        // The unique index must come after the UPDATE, because two or more rows still holding the
        // empty default would make it fail.
        migrationBuilder.CreateIndex(
            name: "IX_AssessEventRegistrations_TicketToken",
            table: "AssessEventRegistrations",
            column: "TicketToken",
            unique: true);
    }
}
