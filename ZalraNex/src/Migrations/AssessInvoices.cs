/*
 * Extends the PostgreSQL schema for invoicing. Up adds plan-level invoice settings and
 * per-organization overrides, widens the payment Mode column, links payments to invoices, and
 * creates tables for invoices, their lines, their recorded payments and a per-organization number
 * counter. Invoices belong to organizations, and lines and payments belong to invoices, each
 * through cascading foreign keys, so deleting an organization removes its invoices and everything
 * under them, but not its counter row. Down reverses the same changes, dropping child tables
 * before the invoice table they reference.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261103090813_AssessInvoices")]
    public partial class AssessInvoices : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Non-nullable with a default of false, so every existing plan row gets false when the
            // column is added instead of the statement failing on rows that have no value.
            migrationBuilder.AddColumn<bool>(
                "InvoicesEnabled",
                "AssessPlans",
                "boolean",
                nullable: false,
                defaultValue: false);

            // Nullable with no default, so existing plans end up with null here rather than a
            // number.
            migrationBuilder.AddColumn<int>(
                "MaxInvoicesPerMonth",
                "AssessPlans",
                "integer",
                nullable: true);

            // Only widens the varchar limit from 12 to 24 characters and keeps the column
            // non-nullable, so existing values carry over unchanged.
            migrationBuilder.AlterColumn<string>(
                "Mode",
                "AssessPayments",
                "character varying(24)",
                maxLength: 24,
                nullable: false,
                oldClrType: typeof(string),
                oldType: "character varying(12)",
                oldMaxLength: 12);

            // Nullable so that payments recorded before this migration can keep null. No foreign
            // key is declared for it here, so the database does not check it against
            // AssessInvoices.
            migrationBuilder.AddColumn<Guid>(
                "InvoiceId",
                "AssessPayments",
                "uuid",
                nullable: true);

            // Both override columns are nullable with no default, so each existing organization
            // starts with null in them.
            migrationBuilder.AddColumn<bool>(
                "InvoicesEnabledOverride",
                "AssessOrganizations",
                "boolean",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                "MaxInvoicesPerMonthOverride",
                "AssessOrganizations",
                "integer",
                nullable: true);

            // Has no foreign key to AssessOrganizations, so rows here survive when an organization
            // is deleted. The unique index created below allows at most one counter row per
            // OrganizationId.
            migrationBuilder.CreateTable(
                name: "AssessInvoiceNumberCounters",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                    LastNumber = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessInvoiceNumberCounters", x => x.Id);
                });

            // Money columns (SubtotalMinor, DiscountMinor, TotalMinor, PaidMinor) are bigint
            // integers, not decimals. Currency allows at most 3 characters and Status at most 16.
            // BookingId is nullable and has no foreign key.
            migrationBuilder.CreateTable(
                name: "AssessInvoices",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                    Number = table.Column<int>(type: "integer", nullable: false),
                    Status = table.Column<string>(type: "character varying(16)", maxLength: 16, nullable: false),
                    Name = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    Email = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    Phone = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: true),
                    Address = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    Currency = table.Column<string>(type: "character varying(3)", maxLength: 3, nullable: false),
                    IssueDate = table.Column<DateOnly>(type: "date", nullable: false),
                    DueDate = table.Column<DateOnly>(type: "date", nullable: false),
                    SubtotalMinor = table.Column<long>(type: "bigint", nullable: false),
                    DiscountMinor = table.Column<long>(type: "bigint", nullable: false),
                    TotalMinor = table.Column<long>(type: "bigint", nullable: false),
                    PaidMinor = table.Column<long>(type: "bigint", nullable: false),
                    Note = table.Column<string>(type: "character varying(2000)", maxLength: 2000, nullable: true),
                    Terms = table.Column<string>(type: "character varying(2000)", maxLength: 2000, nullable: true),
                    RemindersEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    BookingId = table.Column<Guid>(type: "uuid", nullable: true),
                    SentAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    LastReminderAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ReminderCount = table.Column<int>(type: "integer", nullable: false),
                    PaidAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    VoidedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    VoidReason = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                    CreatedByName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessInvoices", x => x.Id);
                    // Cascade means deleting an organization row deletes its invoices, and that
                    // delete cascades again to the line and payment tables below.
                    table.ForeignKey(
                        name: "FK_AssessInvoices_AssessOrganizations_OrganizationId",
                        column: x => x.OrganizationId,
                        principalTable: "AssessOrganizations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // QuantityHundredths is a plain integer column, so any fractional quantity must be
            // scaled to a whole number before it is stored. The line amounts are bigint, like the
            // invoice totals.
            migrationBuilder.CreateTable(
                name: "AssessInvoiceLines",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    InvoiceId = table.Column<Guid>(type: "uuid", nullable: false),
                    Description = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: false),
                    QuantityHundredths = table.Column<int>(type: "integer", nullable: false),
                    UnitPriceMinor = table.Column<long>(type: "bigint", nullable: false),
                    LineTotalMinor = table.Column<long>(type: "bigint", nullable: false),
                    SortOrder = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessInvoiceLines", x => x.Id);
                    // Deleting an invoice deletes its lines.
                    table.ForeignKey(
                        name: "FK_AssessInvoiceLines_AssessInvoices_InvoiceId",
                        column: x => x.InvoiceId,
                        principalTable: "AssessInvoices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Method and RecordedByName are required, but Reference may be null. Rows here are
            // separate from AssessPayments, which only gains a nullable InvoiceId.
            migrationBuilder.CreateTable(
                name: "AssessInvoicePayments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    InvoiceId = table.Column<Guid>(type: "uuid", nullable: false),
                    AmountMinor = table.Column<long>(type: "bigint", nullable: false),
                    Method = table.Column<string>(type: "character varying(16)", maxLength: 16, nullable: false),
                    Reference = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    ReceivedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    RecordedByName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessInvoicePayments", x => x.Id);
                    // Deleting an invoice also deletes its recorded payments.
                    table.ForeignKey(
                        name: "FK_AssessInvoicePayments_AssessInvoices_InvoiceId",
                        column: x => x.InvoiceId,
                        principalTable: "AssessInvoices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // A composite index on the existing AssessPayments table, led by the new InvoiceId. It
            // serves lookups by invoice alone or by invoice and Status together.
            migrationBuilder.CreateIndex(
                "IX_AssessPayments_InvoiceId_Status",
                "AssessPayments",
                new[] { "InvoiceId", "Status" });

            // Ordered by InvoiceId and then SortOrder, so one invoice's lines can be read in
            // display order straight from the index. It is not unique, so two lines of one invoice
            // may share a SortOrder.
            migrationBuilder.CreateIndex(
                "IX_AssessInvoiceLines_InvoiceId_SortOrder",
                "AssessInvoiceLines",
                new[] { "InvoiceId", "SortOrder" });

            // Unique, so inserting a second counter for the same organization fails.
            migrationBuilder.CreateIndex(
                "IX_AssessInvoiceNumberCounters_OrganizationId",
                "AssessInvoiceNumberCounters",
                "OrganizationId",
                unique: true);

            // Foreign key columns get no index of their own in PostgreSQL, so this one supports
            // finding an invoice's payments and the cascade delete.
            migrationBuilder.CreateIndex(
                "IX_AssessInvoicePayments_InvoiceId",
                "AssessInvoicePayments",
                "InvoiceId");

            // BookingId has no foreign key, so this index only speeds up lookups of invoices by
            // booking.
            migrationBuilder.CreateIndex(
                "IX_AssessInvoices_BookingId",
                "AssessInvoices",
                "BookingId");

            // Unique per organization: two invoices of one organization cannot share a Number, but
            // different organizations may reuse the same numbers.
            migrationBuilder.CreateIndex(
                "IX_AssessInvoices_OrganizationId_Number",
                "AssessInvoices",
                new[] { "OrganizationId", "Number" },
                unique: true);

            // Led by OrganizationId, so it serves one organization's queries filtered by Status
            // and then by a DueDate range.
            migrationBuilder.CreateIndex(
                "IX_AssessInvoices_OrganizationId_Status_DueDate",
                "AssessInvoices",
                new[] { "OrganizationId", "Status", "DueDate" });

            // Led by Status without an organization, so it serves queries across all
            // organizations, for example every invoice with a given status whose DueDate is before
            // some day.
            migrationBuilder.CreateIndex(
                "IX_AssessInvoices_Status_DueDate",
                "AssessInvoices",
                new[] { "Status", "DueDate" });

            // Runs last, after the InvoicesEnabled column and its default of false have been
            // added, and receives the same table and column names.
            migrationBuilder.DropBackfillDefaults("AssessPlans", "InvoicesEnabled");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Lines and payments are dropped before AssessInvoices because their foreign keys
            // point at it. The counter table references nothing, so its place in this order is
            // free.
            migrationBuilder.DropTable(
                name: "AssessInvoiceLines");

            migrationBuilder.DropTable(
                name: "AssessInvoiceNumberCounters");

            migrationBuilder.DropTable(
                name: "AssessInvoicePayments");

            // Dropping this table also removes its foreign key to AssessOrganizations and its
            // indexes. All invoice data is lost on the way down.
            migrationBuilder.DropTable(
                name: "AssessInvoices");

            // The index is dropped before the InvoiceId column it covers is removed further down.
            migrationBuilder.DropIndex(
                name: "IX_AssessPayments_InvoiceId_Status",
                table: "AssessPayments");

            // These drops remove the columns and any values stored in them. Unlike Up, no default
            // has to be dealt with.
            migrationBuilder.DropColumn(
                name: "InvoicesEnabled",
                table: "AssessPlans");

            migrationBuilder.DropColumn(
                name: "MaxInvoicesPerMonth",
                table: "AssessPlans");

            migrationBuilder.DropColumn(
                name: "InvoiceId",
                table: "AssessPayments");

            migrationBuilder.DropColumn(
                name: "InvoicesEnabledOverride",
                table: "AssessOrganizations");

            migrationBuilder.DropColumn(
                name: "MaxInvoicesPerMonthOverride",
                table: "AssessOrganizations");

            // Narrows Mode back to 12 characters and runs last in Down. If any stored Mode value
            // is longer than 12 characters, PostgreSQL rejects this change and the rollback stops
            // here.
            migrationBuilder.AlterColumn<string>(
                name: "Mode",
                table: "AssessPayments",
                type: "character varying(12)",
                maxLength: 12,
                nullable: false,
                oldClrType: typeof(string),
                oldType: "character varying(24)",
                oldMaxLength: 24);
        }
    }
}
