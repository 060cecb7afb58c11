/*
 * Adds six string columns to AssessBookingSettings that hold manual payment details and a payment
 * handling choice, and Down drops the same six. The four descriptive ManualPay columns are
 * nullable, so existing rows simply get NULL. ManualPayKind and PaymentHandling are NOT NULL and
 * carry a default, so every existing row receives a value when they are added. Each varchar length
 * caps what the model can store in that column.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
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
            // Nullable with a 120-character limit, so existing settings rows read NULL here until
            // a manual account is set.
            migrationBuilder.AddColumn<string>(
                name: "ManualPayAccountName",
                table: "AssessBookingSettings",
                type: "character varying(120)",
                maxLength: 120,
                nullable: true);

            // Existing rows are backfilled to "MobileMoney", which is 11 characters and so fits
            // the 12-character limit that any other kind value must also respect.
            migrationBuilder.AddColumn<string>(
                name: "ManualPayKind",
                table: "AssessBookingSettings",
                type: "character varying(12)",
                maxLength: 12,
                nullable: false,
                defaultValue: "MobileMoney");

            migrationBuilder.AddColumn<string>(
                name: "ManualPayNote",
                table: "AssessBookingSettings",
                type: "character varying(300)",
                maxLength: 300,
                nullable: true);

            // Held as text rather than a number, so leading zeros or a plus sign are kept, up to
            // 40 characters.
            migrationBuilder.AddColumn<string>(
                name: "ManualPayNumber",
                table: "AssessBookingSettings",
                type: "character varying(40)",
                maxLength: 40,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ManualPayProvider",
                table: "AssessBookingSettings",
                type: "character varying(60)",
                maxLength: 60,
                nullable: true);

            // PaymentHandling is NOT NULL with default "Renvovex", so every existing settings row is
            // backfilled to that value when the column is added; the 12-character limit must fit
            // every value the model stores here.
            migrationBuilder.AddColumn<string>(
                name: "PaymentHandling",
                table: "AssessBookingSettings",
                type: "character varying(12)",
                maxLength: 12,
                nullable: false,
                defaultValue: "Renvovex");

            // Runs last because it names exactly the two defaulted NOT NULL columns, which must
            // already exist by this point.
            migrationBuilder.DropBackfillDefaults("AssessBookingSettings", "ManualPayKind", "PaymentHandling");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down removes all six columns and their data, so rolling back and reapplying resets
            // ManualPayKind and PaymentHandling to their defaults.
            migrationBuilder.DropColumn(
                name: "ManualPayAccountName",
                table: "AssessBookingSettings");

            migrationBuilder.DropColumn(
                name: "ManualPayKind",
                table: "AssessBookingSettings");

            migrationBuilder.DropColumn(
                name: "ManualPayNote",
                table: "AssessBookingSettings");

            migrationBuilder.DropColumn(
                name: "ManualPayNumber",
                table: "AssessBookingSettings");

            migrationBuilder.DropColumn(
                name: "ManualPayProvider",
                table: "AssessBookingSettings");

            migrationBuilder.DropColumn(
                name: "PaymentHandling",
                table: "AssessBookingSettings");
        }
    }
}
