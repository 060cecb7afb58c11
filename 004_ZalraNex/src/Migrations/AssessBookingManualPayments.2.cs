using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261016104325_AssessBookingManualPayments")]
    public partial class AssessBookingManualPayments : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Non-nullable with a default of false, so existing bookings get false and the column
            // can be added to a table that already has rows.
            migrationBuilder.AddColumn<bool>(
                name: "assessment_price_overridden",
                table: "bookings",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Assignments carry their own override flag, separate from the one on bookings;
            // existing rows start as not overridden.
            migrationBuilder.AddColumn<bool>(
                name: "assessment_price_overridden",
                table: "booking_assignments",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Nullable so existing assignments, and any without a manual payment, hold no nonce.
            migrationBuilder.AddColumn<string>(
                name: "manual_payment_nonce",
                table: "booking_assignments",
                type: "text",
                nullable: true);

            // Stored with time zone, which Npgsql expects to be written as a UTC DateTime.
            migrationBuilder.AddColumn<DateTime>(
                name: "manual_payment_recorded_at",
                table: "booking_assignments",
                type: "timestamp with time zone",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "manual_payment_recorded_by_staff_user_id",
                table: "booking_assignments",
                type: "uuid",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back drops these columns with their data, so override flags and manual
            // payment records are lost.
            migrationBuilder.DropColumn(
                name: "assessment_price_overridden",
                table: "bookings");

            migrationBuilder.DropColumn(
                name: "assessment_price_overridden",
                table: "booking_assignments");

            migrationBuilder.DropColumn(
                name: "manual_payment_nonce",
                table: "booking_assignments");

            migrationBuilder.DropColumn(
                name: "manual_payment_recorded_at",
                table: "booking_assignments");

            migrationBuilder.DropColumn(
                name: "manual_payment_recorded_by_staff_user_id",
                table: "booking_assignments");
        }
    }
}
