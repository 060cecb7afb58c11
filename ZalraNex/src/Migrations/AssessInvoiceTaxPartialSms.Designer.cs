using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261103094633_AssessInvoiceTaxPartialSms")]
    public partial class AssessInvoiceTaxPartialSms : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "AssessInvoiceTaxes");

            migrationBuilder.DropTable(
                name: "AssessTaxRates");

            migrationBuilder.DropColumn(
                name: "InvoiceId",
                table: "AssessSmsCreditEntries");

            migrationBuilder.DropColumn(
                name: "AllowPartialPayments",
                table: "AssessInvoices");

            migrationBuilder.DropColumn(
                name: "SmsRemindersEnabled",
                table: "AssessInvoices");

            migrationBuilder.DropColumn(
                name: "TaxMinor",
                table: "AssessInvoices");
        }
    }
}
