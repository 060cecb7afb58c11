using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    partial class AssessBookingDiscounts
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "AssessBookingDiscountOffers");

            migrationBuilder.DropTable(
                name: "AssessBookingDiscountRedemptions");

            migrationBuilder.DropTable(
                name: "AssessBookingDiscounts");

            migrationBuilder.DropIndex(
                name: "IX_AssessBookings_OrganizationId_ClientKey",
                table: "AssessBookings");

            migrationBuilder.DropColumn(
                name: "PaymentReminderEnabled",
                table: "AssessBookingSettings");

            migrationBuilder.DropColumn(
                name: "PaymentReminderHours",
                table: "AssessBookingSettings");

            migrationBuilder.DropColumn(
                name: "ClientKey",
                table: "AssessBookings");

            migrationBuilder.DropColumn(
                name: "DiscountId",
                table: "AssessBookings");

            migrationBuilder.DropColumn(
                name: "DiscountLabel",
                table: "AssessBookings");

            migrationBuilder.DropColumn(
                name: "DiscountMinor",
                table: "AssessBookings");

            migrationBuilder.DropColumn(
                name: "PaymentReminderSentAt",
                table: "AssessBookings");

            migrationBuilder.DropColumn(
                name: "SubtotalMinor",
                table: "AssessBookings");

            migrationBuilder.DropColumn(
                name: "DiscountMinor",
                table: "AssessBookingLines");
        }
    }
}
