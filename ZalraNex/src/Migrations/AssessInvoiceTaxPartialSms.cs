/*
 * Adds tax support and two per-invoice switches to the Assess invoice tables. It creates an
 * organization-level AssessTaxRates list and per-invoice AssessInvoiceTaxes lines. It also adds
 * flag and tax total columns to AssessInvoices and an optional invoice link to
 * AssessSmsCreditEntries. The new NOT NULL invoice columns are added with defaults that fill
 * existing invoices, and those defaults are dropped at the end.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AssessInvoiceTaxPartialSms : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Rates are stored per OrganizationId as whole integers in RateBasisPoints, with
            // IsActive and SortOrder required; no foreign key is declared on OrganizationId.
            migrationBuilder.CreateTable(
                name: "AssessTaxRates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    RateBasisPoints = table.Column<int>(type: "integer", nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    SortOrder = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessTaxRates", x => x.Id);
                });

            // Each tax line carries its own Name, limited to 40 characters, and its own
            // RateBasisPoints, so its values stand apart from any AssessTaxRates row. TaxRateId is
            // nullable with no foreign key, and AmountMinor is a bigint.
            migrationBuilder.CreateTable(
                name: "AssessInvoiceTaxes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    InvoiceId = table.Column<Guid>(type: "uuid", nullable: false),
                    TaxRateId = table.Column<Guid>(type: "uuid", nullable: true),
                    Name = table.Column<string>(type: "character varying(40)", maxLength: 40, nullable: false),
                    RateBasisPoints = table.Column<int>(type: "integer", nullable: false),
                    AmountMinor = table.Column<long>(type: "bigint", nullable: false),
                    SortOrder = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessInvoiceTaxes", x => x.Id);
                    // Cascade: deleting an invoice deletes its tax lines; AssessInvoices must
                    // already exist for this key to be created.
                    table.ForeignKey(
                        name: "FK_AssessInvoiceTaxes_AssessInvoices_InvoiceId",
                        column: x => x.InvoiceId,
                        principalTable: "AssessInvoices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Nullable, so SMS credit entries already stored keep null here; no foreign key or
            // index is added for this column.
            migrationBuilder.AddColumn<Guid>(
                name: "InvoiceId",
                table: "AssessSmsCreditEntries",
                type: "uuid",
                nullable: true);

            // Existing invoices get false for both switches and a TaxMinor of 0 through these
            // three defaults.
            migrationBuilder.AddColumn<bool>(
                name: "AllowPartialPayments",
                table: "AssessInvoices",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "SmsRemindersEnabled",
                table: "AssessInvoices",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<long>(
                name: "TaxMinor",
                table: "AssessInvoices",
                type: "bigint",
                nullable: false,
                defaultValue: 0L);

            // Not unique, so two lines on one invoice can share a SortOrder; the index serves
            // reading an invoice's lines in that order.
            migrationBuilder.CreateIndex(
                name: "IX_AssessInvoiceTaxes_InvoiceId_SortOrder",
                table: "AssessInvoiceTaxes",
                columns: new[] { "InvoiceId", "SortOrder" });

            migrationBuilder.CreateIndex(
                name: "IX_AssessTaxRates_OrganizationId",
                table: "AssessTaxRates",
                column: "OrganizationId");

            // Must come after the three AddColumn calls, because it drops defaults on columns that
            // now exist and are filled; later inserts then have to give values for them.
            migrationBuilder.DropBackfillDefaults("AssessInvoices", "AllowPartialPayments", "SmsRemindersEnabled", "TaxMinor");
        }
    }
}
