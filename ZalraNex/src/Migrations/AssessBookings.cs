/*
 * Adds booking support to the PostgreSQL schema and can take it out again. Up creates ten tables,
 * adds nine columns to four existing tables and builds thirteen indexes, and Down removes all of
 * them. Up creates each table before any table whose foreign key points at it, and Down drops the
 * dependent tables before the tables they reference. AssessOrganizations must already exist for
 * the new foreign keys, and Invoices, AssessPlans and AssessPayments must exist for the new
 * columns. The DbContext attribute ties the migration to AppDbContext, and the Migration attribute
 * gives the identifier used to order and record it in the migrations history.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261014100000_AssessBookings")]
    public partial class AssessBookings : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The blocks table holds a start and end pair per row. The database does not check
            // that EndsAt comes after StartsAt. No foreign key is declared, so OrganizationId is
            // not checked against an organization and these rows are not deleted with one.
            migrationBuilder.CreateTable(
                name: "AssessBookingBlocks",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                    StartsAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    EndsAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    Reason = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Each table in this migration keys on a uuid Id with no database default, so
                    // every insert has to supply the Guid itself.
                    table.PrimaryKey("PK_AssessBookingBlocks", x => x.Id);
                });

            // Label, Type and HelpText are capped at 100, 20 and 300 characters, and PostgreSQL
            // rejects a longer value instead of cutting it. Options is a text array marked not
            // null, so a field with no options must store an empty array, not null. Like blocks,
            // this table has no foreign key to organizations.
            migrationBuilder.CreateTable(
                name: "AssessBookingFields",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                    SortOrder = table.Column<int>(type: "integer", nullable: false),
                    Label = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    Type = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    IsRequired = table.Column<bool>(type: "boolean", nullable: false),
                    Options = table.Column<string[]>(type: "text[]", nullable: false),
                    HelpText = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Fields are ordered through the later (OrganizationId, SortOrder) index. That
                    // index is not unique, so two fields in one organization may share a
                    // SortOrder.
                    table.PrimaryKey("PK_AssessBookingFields", x => x.Id);
                });

            // Each row holds one DayOfWeek with a StartMinute and EndMinute, all plain integers.
            // No check constraint bounds them or requires EndMinute to exceed StartMinute, and no
            // unique key stops several ranges on the same day. Any such rules must be kept by the
            // code that writes these rows.
            migrationBuilder.CreateTable(
                name: "AssessBookingHours",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                    DayOfWeek = table.Column<int>(type: "integer", nullable: false),
                    StartMinute = table.Column<int>(type: "integer", nullable: false),
                    EndMinute = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Rows are found through the OrganizationId-only index created further down.
                    // Nothing here orders them by day.
                    table.PrimaryKey("PK_AssessBookingHours", x => x.Id);
                });

            // Each entry stores a Delta and a BalanceAfter as 32-bit integers, with Reason limited
            // to 40 characters. Nothing in the schema ties BalanceAfter to the sum of earlier
            // deltas or to the SmsCreditBalance column added to organizations below. BookingId is
            // nullable and has no foreign key, so it is not checked against AssessBookings.
            migrationBuilder.CreateTable(
                name: "AssessSmsCreditEntries",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                    Delta = table.Column<int>(type: "integer", nullable: false),
                    Reason = table.Column<string>(type: "character varying(40)", maxLength: 40, nullable: false),
                    BookingId = table.Column<Guid>(type: "uuid", nullable: true),
                    BalanceAfter = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // The later (OrganizationId, CreatedAt) index serves reading one
                    // organization's entries in time order.
                    table.PrimaryKey("PK_AssessSmsCreditEntries", x => x.Id);
                });

            // PriceMinor and DepositValue are bigint, so they hold 64-bit amounts. PayMode and
            // DepositKind are free strings of up to 20 characters with no check on allowed values.
            // DeletedAt is nullable, and no index or filter in this migration involves it.
            migrationBuilder.CreateTable(
                name: "AssessBookingOffers",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: true),
                    DurationMinutes = table.Column<int>(type: "integer", nullable: false),
                    BufferMinutes = table.Column<int>(type: "integer", nullable: false),
                    PriceMinor = table.Column<long>(type: "bigint", nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    PayMode = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    DepositKind = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    DepositValue = table.Column<long>(type: "bigint", nullable: false),
                    SortOrder = table.Column<int>(type: "integer", nullable: false),
                    DeletedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Offers are looked up per organization through the later OrganizationId
                    // index.
                    table.PrimaryKey("PK_AssessBookingOffers", x => x.Id);
                    // Because of the cascade, deleting an organization deletes its offers. The
                    // offer-images foreign key then cascades further and deletes those offers'
                    // images.
                    table.ForeignKey(
                        name: "FK_AssessBookingOffers_AssessOrganizations_OrganizationId",
                        column: x => x.OrganizationId,
                        principalTable: "AssessOrganizations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Source and Code are at most 12 characters and Status at most 24. The three money
            // columns are bigint. BlockedUntil is required, while HoldExpiresAt, ReminderSentAt
            // and CancelledAt may be null. RescheduleCount is a required integer with no database
            // default, so the writer must set it on insert.
            migrationBuilder.CreateTable(
                name: "AssessBookings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                    Source = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                    Code = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                    Status = table.Column<string>(type: "character varying(24)", maxLength: 24, nullable: false),
                    Name = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    Email = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    Phone = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: true),
                    Note = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    StartsAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    EndsAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    BlockedUntil = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    TotalMinor = table.Column<long>(type: "bigint", nullable: false),
                    DueNowMinor = table.Column<long>(type: "bigint", nullable: false),
                    PaidMinor = table.Column<long>(type: "bigint", nullable: false),
                    HoldExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    RescheduleCount = table.Column<int>(type: "integer", nullable: false),
                    ReminderSentAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CancelledAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CancelReason = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Bookings carry three indexes created below: a unique one on (OrganizationId,
                    // Code) and non-unique ones on (OrganizationId, StartsAt) and (Status,
                    // StartsAt).
                    table.PrimaryKey("PK_AssessBookings", x => x.Id);
                    // Deleting an organization cascades to its bookings, and from there the answer
                    // and line foreign keys cascade on to those bookings' answers and lines.
                    table.ForeignKey(
                        name: "FK_AssessBookings_AssessOrganizations_OrganizationId",
                        column: x => x.OrganizationId,
                        principalTable: "AssessOrganizations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Every settings column except ConfirmationMessage, ContactEmail, ContactPhone and
            // UpdatedAt is not null, and none has a database default. Each insert must therefore
            // supply all the flags, hour and day counts, the time zone name of up to 64 characters
            // and Revision.
            migrationBuilder.CreateTable(
                name: "AssessBookingSettings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                    IsOpen = table.Column<bool>(type: "boolean", nullable: false),
                    ServiceLabel = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                    RefundPolicy = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    TimeZone = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    MinNoticeHours = table.Column<int>(type: "integer", nullable: false),
                    MaxAdvanceDays = table.Column<int>(type: "integer", nullable: false),
                    SlotStepMinutes = table.Column<int>(type: "integer", nullable: false),
                    RequirePhone = table.Column<bool>(type: "boolean", nullable: false),
                    AllowClientCancel = table.Column<bool>(type: "boolean", nullable: false),
                    ClientCancelCutoffHours = table.Column<int>(type: "integer", nullable: false),
                    AllowClientReschedule = table.Column<bool>(type: "boolean", nullable: false),
                    ClientRescheduleCutoffHours = table.Column<int>(type: "integer", nullable: false),
                    MaxClientReschedules = table.Column<int>(type: "integer", nullable: false),
                    RemindersEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    ReminderHoursBefore = table.Column<int>(type: "integer", nullable: false),
                    ReminderBySms = table.Column<bool>(type: "boolean", nullable: false),
                    ReminderByEmail = table.Column<bool>(type: "boolean", nullable: false),
                    ConfirmBySms = table.Column<bool>(type: "boolean", nullable: false),
                    ConfirmationMessage = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    ContactEmail = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    ContactPhone = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: true),
                    Revision = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // The unique OrganizationId index created later allows at most one settings
                    // row per organization.
                    table.PrimaryKey("PK_AssessBookingSettings", x => x.Id);
                    // No onDelete is given, so the constraint uses NoAction. Deleting an
                    // organization that still has a settings row fails in the database until that
                    // row is removed first, unlike offers and bookings, which cascade.
                    table.ForeignKey(
                        name: "FK_AssessBookingSettings_AssessOrganizations_OrganizationId",
                        column: x => x.OrganizationId,
                        principalTable: "AssessOrganizations",
                        principalColumn: "Id");
                });

            // Each image row belongs to one offer through OfferId and stores a Url of up to 500
            // characters, plus a SortOrder.
            migrationBuilder.CreateTable(
                name: "AssessBookingOfferImages",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OfferId = table.Column<Guid>(type: "uuid", nullable: false),
                    Url = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: false),
                    SortOrder = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Images are read per offer in order through the later (OfferId, SortOrder)
                    // index. That index is not unique, so two images of one offer may share a
                    // SortOrder.
                    table.PrimaryKey("PK_AssessBookingOfferImages", x => x.Id);
                    // Deleting an offer row deletes its images.
                    table.ForeignKey(
                        name: "FK_AssessBookingOfferImages_AssessBookingOffers_OfferId",
                        column: x => x.OfferId,
                        principalTable: "AssessBookingOffers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each answer stores its own Label, capped at 100 characters like
            // AssessBookingFields.Label, and a Value of up to 2000 characters. There is no foreign
            // key to the fields table, so an answer stays when a field row is deleted or changed.
            migrationBuilder.CreateTable(
                name: "AssessBookingAnswers",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    BookingId = table.Column<Guid>(type: "uuid", nullable: false),
                    SortOrder = table.Column<int>(type: "integer", nullable: false),
                    Label = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    Value = table.Column<string>(type: "character varying(2000)", maxLength: 2000, nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Answers are fetched per booking through the later BookingId index.
                    table.PrimaryKey("PK_AssessBookingAnswers", x => x.Id);
                    // Deleting a booking deletes its answers.
                    table.ForeignKey(
                        name: "FK_AssessBookingAnswers_AssessBookings_BookingId",
                        column: x => x.BookingId,
                        principalTable: "AssessBookings",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each line has its own Name, duration, buffer, price and due-now columns, so its
            // stored values are unaffected when an offer row changes. OfferId is nullable and has
            // no foreign key, so deleting an offer neither blocks nor touches existing lines.
            migrationBuilder.CreateTable(
                name: "AssessBookingLines",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    BookingId = table.Column<Guid>(type: "uuid", nullable: false),
                    OfferId = table.Column<Guid>(type: "uuid", nullable: true),
                    Name = table.Column<string>(type: "text", nullable: false),
                    DurationMinutes = table.Column<int>(type: "integer", nullable: false),
                    BufferMinutes = table.Column<int>(type: "integer", nullable: false),
                    PriceMinor = table.Column<long>(type: "bigint", nullable: false),
                    DueNowMinor = table.Column<long>(type: "bigint", nullable: false),
                    SortOrder = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Lines are fetched per booking through the later BookingId index.
                    table.PrimaryKey("PK_AssessBookingLines", x => x.Id);
                    // Deleting a booking deletes its lines.
                    table.ForeignKey(
                        name: "FK_AssessBookingLines_AssessBookings_BookingId",
                        column: x => x.BookingId,
                        principalTable: "AssessBookings",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The column is nullable with no default, so every existing invoice gets NULL here.
            migrationBuilder.AddColumn<int>(
                name: "AssessSmsCredits",
                table: "Invoices",
                type: "integer",
                nullable: true);

            // The column is not null with a default of false, so every existing plan row is filled
            // with false when the column is added.
            migrationBuilder.AddColumn<bool>(
                name: "BookingsEnabled",
                table: "AssessPlans",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // The column is nullable with no default, so existing plans get NULL here, as they do
            // for MaxBookingsPerMonth below.
            migrationBuilder.AddColumn<int>(
                name: "MaxBookingOffers",
                table: "AssessPlans",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "MaxBookingsPerMonth",
                table: "AssessPlans",
                type: "integer",
                nullable: true);

            // The column is nullable, with no foreign key or index, so existing payments get NULL
            // and the value is not checked against AssessBookings.
            migrationBuilder.AddColumn<Guid>(
                name: "BookingId",
                table: "AssessPayments",
                type: "uuid",
                nullable: true);

            // The three override columns on organizations are nullable with no default, so every
            // existing organization starts with NULL in each.
            migrationBuilder.AddColumn<bool>(
                name: "BookingsEnabledOverride",
                table: "AssessOrganizations",
                type: "boolean",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "MaxBookingOffersOverride",
                table: "AssessOrganizations",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "MaxBookingsPerMonthOverride",
                table: "AssessOrganizations",
                type: "integer",
                nullable: true);

            // The column is not null with a default of 0, so every existing organization gets a
            // balance of 0.
            migrationBuilder.AddColumn<int>(
                name: "SmsCreditBalance",
                table: "AssessOrganizations",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // Each index below is created after all tables and columns exist, and each name
            // follows the IX_Table_Columns pattern used by the EF Core tooling.
            migrationBuilder.CreateIndex(
                name: "IX_AssessBookingAnswers_BookingId",
                table: "AssessBookingAnswers",
                column: "BookingId");

            migrationBuilder.CreateIndex(
                name: "IX_AssessBookingBlocks_OrganizationId_StartsAt",
                table: "AssessBookingBlocks",
                columns: new[] { "OrganizationId", "StartsAt" });

            migrationBuilder.CreateIndex(
                name: "IX_AssessBookingFields_OrganizationId_SortOrder",
                table: "AssessBookingFields",
                columns: new[] { "OrganizationId", "SortOrder" });

            migrationBuilder.CreateIndex(
                name: "IX_AssessBookingHours_OrganizationId",
                table: "AssessBookingHours",
                column: "OrganizationId");

            migrationBuilder.CreateIndex(
                name: "IX_AssessBookingLines_BookingId",
                table: "AssessBookingLines",
                column: "BookingId");

            migrationBuilder.CreateIndex(
                name: "IX_AssessBookingOfferImages_OfferId_SortOrder",
                table: "AssessBookingOfferImages",
                columns: new[] { "OfferId", "SortOrder" });

            migrationBuilder.CreateIndex(
                name: "IX_AssessBookingOffers_OrganizationId",
                table: "AssessBookingOffers",
                column: "OrganizationId");

            // Being unique, this index makes a second settings row for the same organization fail
            // on insert.
            migrationBuilder.CreateIndex(
                name: "IX_AssessBookingSettings_OrganizationId",
                table: "AssessBookingSettings",
                column: "OrganizationId",
                unique: true);

            // The uniqueness covers the pair of columns. The same Code may appear in two
            // organizations, but a second booking with an existing Code in the same organization
            // fails on insert.
            migrationBuilder.CreateIndex(
                name: "IX_AssessBookings_OrganizationId_Code",
                table: "AssessBookings",
                columns: new[] { "OrganizationId", "Code" },
                unique: true);

            // This index leads with OrganizationId, so it serves one organization's bookings
            // ordered or ranged by StartsAt.
            migrationBuilder.CreateIndex(
                name: "IX_AssessBookings_OrganizationId_StartsAt",
                table: "AssessBookings",
                columns: new[] { "OrganizationId", "StartsAt" });

            // This index leads with Status instead of OrganizationId, so it serves lookups by
            // status and start time across every organization at once.
            migrationBuilder.CreateIndex(
                name: "IX_AssessBookings_Status_StartsAt",
                table: "AssessBookings",
                columns: new[] { "Status", "StartsAt" });

            // Credit entries are read per organization in CreatedAt order through this index.
            migrationBuilder.CreateIndex(
                name: "IX_AssessSmsCreditEntries_OrganizationId_CreatedAt",
                table: "AssessSmsCreditEntries",
                columns: new[] { "OrganizationId", "CreatedAt" });

            // The call names exactly the two table and column pairs that were added with a
            // defaultValue above. It runs only after both AddColumn calls, so both columns exist
            // by then.
            migrationBuilder.DropBackfillDefaults("AssessOrganizations", "SmsCreditBalance");
            migrationBuilder.DropBackfillDefaults("AssessPlans", "BookingsEnabled");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down first deletes the TenantSlugs row whose Slug is 'book' and whose Kind is
            // 'Reserved'. Both conditions must match, so a 'book' row of any other Kind is kept.
            migrationBuilder.Sql("DELETE FROM \"TenantSlugs\" WHERE \"Slug\" = 'book' AND \"Kind\" = 'Reserved';");

            // Answers are dropped before AssessBookings because their foreign key references that
            // table and would block its drop.
            migrationBuilder.DropTable(
                name: "AssessBookingAnswers");

            // Blocks, fields and hours declare no foreign keys, so their place in the drop order
            // does not matter.
            migrationBuilder.DropTable(
                name: "AssessBookingBlocks");

            migrationBuilder.DropTable(
                name: "AssessBookingFields");

            migrationBuilder.DropTable(
                name: "AssessBookingHours");

            // Lines also reference AssessBookings and must be gone before that table is dropped.
            migrationBuilder.DropTable(
                name: "AssessBookingLines");

            // Images reference AssessBookingOffers and must be dropped before it.
            migrationBuilder.DropTable(
                name: "AssessBookingOfferImages");

            // The settings foreign key points at AssessOrganizations, which Down keeps, so this
            // drop only removes the constraint together with the table.
            migrationBuilder.DropTable(
                name: "AssessBookingSettings");

            // Credit entries declare no foreign keys, so dropping them depends on no other table.
            migrationBuilder.DropTable(
                name: "AssessSmsCreditEntries");

            // AssessBookings can be dropped here because answers and lines, the only tables
            // referencing it, are already gone.
            migrationBuilder.DropTable(
                name: "AssessBookings");

            // Offers go last among the new tables because their images have already been dropped.
            migrationBuilder.DropTable(
                name: "AssessBookingOffers");

            // Dropping a column discards its stored values, and Down does not copy them anywhere,
            // so running Up again leaves these columns at NULL or at their defaults.
            migrationBuilder.DropColumn(
                name: "AssessSmsCredits",
                table: "Invoices");

            // The plan columns are removed in the same order Up added them.
            migrationBuilder.DropColumn(
                name: "BookingsEnabled",
                table: "AssessPlans");

            migrationBuilder.DropColumn(
                name: "MaxBookingOffers",
                table: "AssessPlans");

            migrationBuilder.DropColumn(
                name: "MaxBookingsPerMonth",
                table: "AssessPlans");

            // Payment rows stay, but any booking link stored in this column is lost.
            migrationBuilder.DropColumn(
                name: "BookingId",
                table: "AssessPayments");

            // The override and balance columns on organizations are removed last. Any balances
            // accumulated after Up are discarded with SmsCreditBalance.
            migrationBuilder.DropColumn(
                name: "BookingsEnabledOverride",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "MaxBookingOffersOverride",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "MaxBookingsPerMonthOverride",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "SmsCreditBalance",
                table: "AssessOrganizations");
        }
    }
}
