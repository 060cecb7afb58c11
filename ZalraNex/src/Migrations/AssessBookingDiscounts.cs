using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261016131847_AssessBookingDiscounts")]
    public partial class AssessBookingDiscounts : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Redemptions carry no foreign keys, so this table can be created first. Deleting a
            // discount, booking or organization leaves its redemption rows in place.
            migrationBuilder.CreateTable(
                name: "AssessBookingDiscountRedemptions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                    DiscountId = table.Column<Guid>(type: "uuid", nullable: false),
                    BookingId = table.Column<Guid>(type: "uuid", nullable: false),
                    ClientKey = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    Phone = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: true),
                    AmountMinor = table.Column<long>(type: "bigint", nullable: false),
                    ReversedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessBookingDiscountRedemptions", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "AssessBookingDiscounts",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(80)", maxLength: 80, nullable: false),
                    Code = table.Column<string>(type: "character varying(24)", maxLength: 24, nullable: true),
                    Scope = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                    Kind = table.Column<string>(type: "character varying(8)", maxLength: 8, nullable: false),
                    Value = table.Column<long>(type: "bigint", nullable: false),
                    MaxDiscountMinor = table.Column<long>(type: "bigint", nullable: true),
                    MinSubtotalMinor = table.Column<long>(type: "bigint", nullable: false),
                    StartsAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    EndsAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    MaxRedemptions = table.Column<int>(type: "integer", nullable: true),
                    MaxPerClient = table.Column<int>(type: "integer", nullable: true),
                    NewClientsOnly = table.Column<bool>(type: "boolean", nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    DeletedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessBookingDiscounts", x => x.Id);
                    // Deleting an organization deletes its discounts, and through the next table
                    // their offer links. Redemption rows are not affected.
                    table.ForeignKey(
                        name: "FK_AssessBookingDiscounts_AssessOrganizations_OrganizationId",
                        column: x => x.OrganizationId,
                        principalTable: "AssessOrganizations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Created after AssessBookingDiscounts because its foreign key references that table.
            migrationBuilder.CreateTable(
                name: "AssessBookingDiscountOffers",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    DiscountId = table.Column<Guid>(type: "uuid", nullable: false),
                    OfferId = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessBookingDiscountOffers", x => x.Id);
                    // The full name, ending in _DiscountId, is 64 characters, one over
                    // PostgreSQL's 63-byte identifier limit, so it is stored shortened with a
                    // trailing ~. Any later migration must refer to this key by the shortened
                    // name.
                    table.ForeignKey(
                        name: "FK_AssessBookingDiscountOffers_AssessBookingDiscounts_Discount~",
                        column: x => x.DiscountId,
                        principalTable: "AssessBookingDiscounts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.AddColumn<bool>(
                name: "PaymentReminderEnabled",
                table: "AssessBookingSettings",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Existing settings rows get 0 here.
            migrationBuilder.AddColumn<int>(
                name: "PaymentReminderHours",
                table: "AssessBookingSettings",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<string>(
                name: "ClientKey",
                table: "AssessBookings",
                type: "character varying(256)",
                maxLength: 256,
                nullable: true);

            // Nullable with no foreign key, so deleting a discount neither clears nor blocks
            // bookings that point at it.
            migrationBuilder.AddColumn<Guid>(
                name: "DiscountId",
                table: "AssessBookings",
                type: "uuid",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "DiscountLabel",
                table: "AssessBookings",
                type: "character varying(120)",
                maxLength: 120,
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "DiscountMinor",
                table: "AssessBookings",
                type: "bigint",
                nullable: false,
                defaultValue: 0L);

            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "PaymentReminderSentAt",
                table: "AssessBookings",
                type: "timestamp with time zone",
                nullable: true);

            // Existing bookings get SubtotalMinor 0 and DiscountMinor 0 whatever their stored
            // total. For example, a booking with TotalMinor 5000 reads a subtotal of 0 after this
            // runs.
            migrationBuilder.AddColumn<long>(
                name: "SubtotalMinor",
                table: "AssessBookings",
                type: "bigint",
                nullable: false,
                defaultValue: 0L);

            // Existing booking lines get DiscountMinor 0.
            migrationBuilder.AddColumn<long>(
                name: "DiscountMinor",
                table: "AssessBookingLines",
                type: "bigint",
                nullable: false,
                defaultValue: 0L);

            // Unique, so a discount links to a given offer at most once.
            migrationBuilder.CreateIndex(
                name: "IX_AssessBookingDiscountOffers_DiscountId_OfferId",
                table: "AssessBookingDiscountOffers",
                columns: new[] { "DiscountId", "OfferId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_AssessBookingDiscountRedemptions_BookingId",
                table: "AssessBookingDiscountRedemptions",
                column: "BookingId");

            // Unique, so a discount can be recorded against a given booking only once. A second
            // insert for the same pair fails.
            migrationBuilder.CreateIndex(
                name: "IX_AssessBookingDiscountRedemptions_DiscountId_BookingId",
                table: "AssessBookingDiscountRedemptions",
                columns: new[] { "DiscountId", "BookingId" },
                unique: true);

            // Not unique: the same client may hold several redemptions of one discount. ClientKey
            // is nullable, and rows with a null key are indexed as well.
            migrationBuilder.CreateIndex(
                name: "IX_AssessBookingDiscountRedemptions_DiscountId_ClientKey",
                table: "AssessBookingDiscountRedemptions",
                columns: new[] { "DiscountId", "ClientKey" });

            // Not unique, so two discounts in one organization can share a code as far as the
            // database is concerned. Code may also be null.
            migrationBuilder.CreateIndex(
                name: "IX_AssessBookingDiscounts_OrganizationId_Code",
                table: "AssessBookingDiscounts",
                columns: new[] { "OrganizationId", "Code" });

            migrationBuilder.CreateIndex(
                name: "IX_AssessBookings_OrganizationId_ClientKey",
                table: "AssessBookings",
                columns: new[] { "OrganizationId", "ClientKey" });

            // Across these three calls, the columns listed are exactly the non-nullable ones added
            // above with a defaultValue. The calls come after all of those AddColumn steps.
            migrationBuilder.DropBackfillDefaults("AssessBookingLines", "DiscountMinor");
            migrationBuilder.DropBackfillDefaults("AssessBookingSettings", "PaymentReminderEnabled", "PaymentReminderHours");
            migrationBuilder.DropBackfillDefaults("AssessBookings", "DiscountMinor", "SubtotalMinor");
        }
    }
}
