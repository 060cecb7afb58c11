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
            // Existing plan rows need a value for a non-null column, so every plan starts with
            // invoicing switched off until it is changed.
            migrationBuilder.AddColumn<bool>(
                "InvoicesEnabled",
                "AssessPlans",
                "boolean",
                nullable: false,
                defaultValue: false);

            // The column is nullable, so existing plans get no value here. A value is set only
            // when written explicitly.
            migrationBuilder.AddColumn<int>(
                "MaxInvoicesPerMonth",
                "AssessPlans",
                "integer",
                nullable: true);

            // This only widens the column from 12 to 24 characters, so stored values still fit.
            // Narrowing it back would fail for any value longer than 12.
            migrationBuilder.AlterColumn<string>(
                "Mode",
                "AssessPayments",
                "character varying(24)",
                maxLength: 24,
                nullable: false,
                oldClrType: typeof(string),
                oldType: "character varying(12)",
                oldMaxLength: 12);

            // The column is nullable, so every payment that already exists stays unlinked to any
            // invoice.
            migrationBuilder.AddColumn<Guid>(
                "InvoiceId",
                "AssessPayments",
                "uuid",
                nullable: true);

            // The override is nullable, so existing organizations start with no value and none is
            // filled in.
            migrationBuilder.AddColumn<bool>(
                "InvoicesEnabledOverride",
                "AssessOrganizations",
                "boolean",
                nullable: true);

            // This column is nullable like the switch override, so existing organizations start
            // with no per-organization limit value.
            migrationBuilder.AddColumn<int>(
                "MaxInvoicesPerMonthOverride",
                "AssessOrganizations",
                "integer",
                nullable: true);

            // The unique index on OrganizationId below limits this table to one counter row per
            // organization. Next is the value the invoice numbering reads and advances for that
            // organization.
            migrationBuilder.CreateTable(
                "AssessInvoiceNumberCounters",
                table => new
                {
                    OrganizationId = table.Column<Guid>(
                        "uuid",
                        nullable: false),
                    Id = table.Column<Guid>(
                        "uuid",
                        nullable: false),
                    Next = table.Column<int>(
                        "integer",
                        nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(
                        "timestamp with time zone",
                        nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(
                        "timestamp with time zone",
                        nullable: true)
                },
                constraints: table =>
                {
                    // The key is the surrogate Id, not OrganizationId. The one-per-organization
                    // rule rests only on the unique index.
                    table.PrimaryKey(
                        "PK_AssessInvoiceNumberCounters",
                        x => x.Id);
                });

            migrationBuilder.CreateTable(
                "AssessInvoices",
                table => new
                {
                    Id = table.Column<Guid>(
                        "uuid",
                        nullable: false),
                    OrganizationId = table.Column<Guid>(
                        "uuid",
                        nullable: false),
                    Number = table.Column<int>(
                        "integer",
                        nullable: false),
                    Status = table.Column<string>(
                        "character varying(16)",
                        maxLength: 16,
                        nullable: false),
                    BillToName = table.Column<string>(
                        "character varying(200)",
                        maxLength: 200,
                        nullable: false),
                    BillToEmail = table.Column<string>(
                        "character varying(256)",
                        maxLength: 256,
                        nullable: false),
                    BillToDocumentNumber = table.Column<string>(
                        "character varying(30)",
                        maxLength: 30,
                        nullable: true),
                    BillToAddress = table.Column<string>(
                        "character varying(500)",
                        maxLength: 500,
                        nullable: true),
                    EffectiveDate = table.Column<DateOnly>(
                        "date",
                        nullable: false),
                    DueDate = table.Column<DateOnly>(
                        "date",
                        nullable: false),
                    Currency = table.Column<string>(
                        "character varying(3)",
                        maxLength: 3,
                        nullable: false),
                    Subtotal = table.Column<long>(
                        "bigint",
                        nullable: false),
                    Discount = table.Column<long>(
                        "bigint",
                        nullable: false),
                    Tax = table.Column<long>(
                        "bigint",
                        nullable: false),
                    Total = table.Column<long>(
                        "bigint",
                        nullable: false),
                    Notes = table.Column<string>(
                        "character varying(2000)",
                        maxLength: 2000,
                        nullable: true),
                    Terms = table.Column<string>(
                        "character varying(2000)",
                        maxLength: 2000,
                        nullable: true),
                    BookingId = table.Column<Guid>(
                        "uuid",
                        nullable: true),
                    IssuedAt = table.Column<DateTimeOffset>(
                        "timestamp with time zone",
                        nullable: true),
                    RemindersEnabled = table.Column<bool>(
                        "boolean",
                        nullable: false),
                    LastReminderAt = table.Column<DateTimeOffset>(
                        "timestamp with time zone",
                        nullable: true),
                    ReminderCount = table.Column<int>(
                        "integer",
                        nullable: false),
                    PaidAt = table.Column<DateTimeOffset>(
                        "timestamp with time zone",
                        nullable: true),
                    VoidedAt = table.Column<DateTimeOffset>(
                        "timestamp with time zone",
                        nullable: true),
                    VoidReason = table.Column<string>(
                        "character varying(300)",
                        maxLength: 300,
                        nullable: true),
                    PdfStorageKey = table.Column<string>(
                        "character varying(200)",
                        maxLength: 200,
                        nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(
                        "timestamp with time zone",
                        nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(
                        "timestamp with time zone",
                        nullable: true)
                },
                constraints: table =>
                {
                    // Invoices are keyed by Id. The per-organization Number is a separate column
                    // with its own unique index.
                    table.PrimaryKey(
                        "PK_AssessInvoices",
                        x => x.Id);
                    // Deleting an organization removes its invoices. Through the cascades on lines
                    // and invoice payments, it removes those rows too.
                    table.ForeignKey(
                        "FK_AssessInvoices_AssessOrganizations_OrganizationId",
                        x => x.OrganizationId,
                        "AssessOrganizations",
                        "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                "AssessInvoiceLines",
                table => new
                {
                    Id = table.Column<Guid>(
                        "uuid",
                        nullable: false),
                    InvoiceId = table.Column<Guid>(
                        "uuid",
                        nullable: false),
                    Description = table.Column<string>(
                        "character varying(300)",
                        maxLength: 300,
                        nullable: false),
                    Quantity = table.Column<int>(
                        "integer",
                        nullable: false),
                    UnitPrice = table.Column<long>(
                        "bigint",
                        nullable: false),
                    Total = table.Column<long>(
                        "bigint",
                        nullable: false),
                    SortOrder = table.Column<int>(
                        "integer",
                        nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(
                        "timestamp with time zone",
                        nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(
                        "timestamp with time zone",
                        nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey(
                        "PK_AssessInvoiceLines",
                        x => x.Id);
                    // Lines exist only with their invoice and are deleted along with it.
                    table.ForeignKey(
                        "FK_AssessInvoiceLines_AssessInvoices_InvoiceId",
                        x => x.InvoiceId,
                        "AssessInvoices",
                        "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                "AssessInvoicePayments",
                table => new
                {
                    Id = table.Column<Guid>(
                        "uuid",
                        nullable: false),
                    InvoiceId = table.Column<Guid>(
                        "uuid",
                        nullable: false),
                    Amount = table.Column<long>(
                        "bigint",
                        nullable: false),
                    Status = table.Column<string>(
                        "character varying(16)",
                        maxLength: 16,
                        nullable: false),
                    ExternalReference = table.Column<string>(
                        "character varying(100)",
                        maxLength: 100,
                        nullable: true),
                    PaidAt = table.Column<DateTimeOffset>(
                        "timestamp with time zone",
                        nullable: false),
                    RecordedBy = table.Column<string>(
                        "character varying(200)",
                        maxLength: 200,
                        nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(
                        "timestamp with time zone",
                        nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(
                        "timestamp with time zone",
                        nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey(
                        "PK_AssessInvoicePayments",
                        x => x.Id);
                    // Recorded invoice payments are deleted with their invoice. They do not
                    // survive the invoice as separate records.
                    table.ForeignKey(
                        "FK_AssessInvoicePayments_AssessInvoices_InvoiceId",
                        x => x.InvoiceId,
                        "AssessInvoices",
                        "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // InvoiceId leads this index, so it also serves lookups by InvoiceId alone. Status
            // narrows those lookups to one status per invoice.
            migrationBuilder.CreateIndex(
                "IX_AssessPayments_InvoiceId_Status",
                "AssessPayments",
                new[] { "InvoiceId", "Status" });

            // Lines are read per invoice, and the index is ordered by SortOrder within each
            // invoice. SortOrder is not unique, so two lines may share a position.
            migrationBuilder.CreateIndex(
                "IX_AssessInvoiceLines_InvoiceId_SortOrder",
                "AssessInvoiceLines",
                new[] { "InvoiceId", "SortOrder" });

            migrationBuilder.CreateIndex(
                "IX_AssessInvoiceNumberCounters_OrganizationId",
                "AssessInvoiceNumberCounters",
                "OrganizationId",
                unique: true);

            migrationBuilder.CreateIndex(
                "IX_AssessInvoicePayments_InvoiceId",
                "AssessInvoicePayments",
                "InvoiceId");

            // This index is for looking up invoices by booking. BookingId is nullable, so invoices
            // without a booking keep a null here.
            migrationBuilder.CreateIndex(
                "IX_AssessInvoices_BookingId",
                "AssessInvoices",
                "BookingId");

            // Invoice numbers must be unique within an organization, but two organizations may
            // both have invoice 1. Drawing two numbers for one organization from a stale counter
            // value makes the second insert fail here.
            migrationBuilder.CreateIndex(
                "IX_AssessInvoices_OrganizationId_Number",
                "AssessInvoices",
                new[] { "OrganizationId", "Number" },
                unique: true);

            // This index covers queries scoped to one organization that filter by status and then
            // by a range of due dates.
            migrationBuilder.CreateIndex(
                "IX_AssessInvoices_OrganizationId_Status_DueDate",
                "AssessInvoices",
                new[] { "OrganizationId", "Status", "DueDate" });

            // With no organization column leading, this index covers status and due-date scans
            // across all organizations.
            migrationBuilder.CreateIndex(
                "IX_AssessInvoices_Status_DueDate",
                "AssessInvoices",
                new[] { "Status", "DueDate" });
        }
    }
}
