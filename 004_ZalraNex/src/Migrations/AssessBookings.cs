using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AssessBookings : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Only the row with Kind 'Reserved' is removed, so any other "TenantSlugs" row using
            // 'book' stays in place.
            migrationBuilder.Sql("DELETE FROM \"TenantSlugs\" WHERE \"Slug\" = 'book' AND \"Kind\" = 'Reserved';");

            migrationBuilder.DropTable(
                name: "AssessBookingAnswers");

            migrationBuilder.DropTable(
                name: "AssessBookingBlocks");

            migrationBuilder.DropTable(
                name: "AssessBookingFields");

            migrationBuilder.DropTable(
                name: "AssessBookingHours");

            migrationBuilder.DropTable(
                name: "AssessBookingLines");

            migrationBuilder.DropTable(
                name: "AssessBookingOfferImages");

            migrationBuilder.DropTable(
                name: "AssessBookingSettings");

            migrationBuilder.DropTable(
                name: "AssessSmsCreditEntries");

            // AssessBookings and AssessBookingOffers are dropped after the other booking tables,
            // so tables that may point at them are already gone.
            migrationBuilder.DropTable(
                name: "AssessBookings");

            migrationBuilder.DropTable(
                name: "AssessBookingOffers");

            // Dropping these columns discards their data. Running Up again recreates the columns
            // but not the stored values.
            migrationBuilder.DropColumn(
                name: "AssessSmsCredits",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "BookingsEnabled",
                table: "AssessPlans");

            migrationBuilder.DropColumn(
                name: "MaxBookingOffers",
                table: "AssessPlans");

            migrationBuilder.DropColumn(
                name: "MaxBookingsPerMonth",
                table: "AssessPlans");

            // BookingId goes after AssessBookings, so payments lose their booking link once the
            // bookings themselves are gone.
            migrationBuilder.DropColumn(
                name: "BookingId",
                table: "AssessPayments");

            migrationBuilder.DropColumn(
                name: "BookingsEnabledOverride",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "MaxBookingOffersOverride",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "MaxBookingsPerMonthOverride",
                table: "AssessOrganizations");

            // The balance is dropped together with its ledger in AssessSmsCreditEntries. Neither
            // can be rebuilt from the other afterwards.
            migrationBuilder.DropColumn(
                name: "SmsCreditBalance",
                table: "AssessOrganizations");
        }
    }
}
