using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261019091411_AssessPlanExtraPricesAndInvoiceCurrency")]
    public partial class AssessPlanExtraPricesAndInvoiceCurrency : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Stored as jsonb and nullable, so existing plans get null.
            migrationBuilder.AddColumn<string>(
                name: "ExtraPricesJson",
                table: "AssessPlans",
                type: "jsonb",
                nullable: true);

            // The column is non-null, so existing invoices are filled with the default given here.
            migrationBuilder.AddColumn<string>(
                name: "Currency",
                table: "Invoices",
                type: "text",
                nullable: false,
                defaultValue: "");

            // Must follow the AddColumn above, because it names that column.
            migrationBuilder.DropBackfillDefaults("Invoices", "Currency");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "ExtraPricesJson",
                table: "AssessPlans");

            migrationBuilder.DropColumn(
                name: "Currency",
                table: "Invoices");
        }
    }
}
