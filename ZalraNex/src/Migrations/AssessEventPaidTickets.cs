using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using NpgsqlTypes;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261012130145_AssessEventPaidTickets")]
    public partial class AssessEventPaidTickets : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The 0 default lets a non-null column be added to a table that already has rows, so
            // every existing ticket type gets 0.
            migrationBuilder.AddColumn<long>(
                name: "PriceMinor",
                table: "AssessEventTicketTypes",
                type: "bigint",
                nullable: false,
                defaultValue: 0L);

            migrationBuilder.AddColumn<Guid>(
                name: "EventId",
                table: "AssessPayments",
                type: "uuid",
                nullable: true);

            // This column and EventId are nullable so that existing payments, which belong to no
            // registration, stay valid.
            migrationBuilder.AddColumn<Guid>(
                name: "EventRegistrationId",
                table: "AssessPayments",
                type: "uuid",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_AssessPayments_EventRegistrationId",
                table: "AssessPayments",
                column: "EventRegistrationId");

            // No onDelete is given, so this key uses the default NoAction. A registration that a
            // payment points to cannot be deleted, and neither can an event whose deletion would
            // cascade to such a registration.
            migrationBuilder.AddForeignKey(
                name: "FK_AssessPayments_AssessEventRegistrations_EventRegistrationId",
                table: "AssessPayments",
                column: "EventRegistrationId",
                principalTable: "AssessEventRegistrations",
                principalColumn: "Id");

            migrationBuilder.DropBackfillDefaults("AssessEventTicketTypes", "PriceMinor");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_AssessPayments_AssessEventRegistrations_EventRegistrationId",
                table: "AssessPayments");

            migrationBuilder.DropIndex(
                name: "IX_AssessPayments_EventRegistrationId",
                table: "AssessPayments");

            migrationBuilder.DropColumn(
                name: "PriceMinor",
                table: "AssessEventTicketTypes");

            migrationBuilder.DropColumn(
                name: "EventId",
                table: "AssessPayments");

            migrationBuilder.DropColumn(
                name: "EventRegistrationId",
                table: "AssessPayments");
        }
    }
}
