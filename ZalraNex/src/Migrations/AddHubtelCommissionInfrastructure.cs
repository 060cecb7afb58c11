/*
 * Adds four columns across Schools, Invoices, FeePayments and AdmissionFormPayments, and backfills
 * existing rows from data already stored. New NOT NULL columns start with a default of 0, then SQL
 * updates overwrite chosen rows. Down drops all four columns.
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
    [Migration("20260814154350_AddHubtelCommissionInfrastructure")]
    public partial class AddHubtelCommissionInfrastructure : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "LastHubtelCommissionInvoicedAt",
                table: "Schools",
                type: "timestamp with time zone",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "Type",
                table: "Invoices",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.Sql("UPDATE \"Invoices\" SET \"Type\" = 1 WHERE \"OnboardingRequestId\" IS NOT NULL");

            migrationBuilder.AddColumn<int>(
                name: "Provider",
                table: "FeePayments",
                type: "integer",
                nullable: true);

            // Only rows with Method 'Online' get 0; other existing rows keep null, which this
            // nullable column allows.
            migrationBuilder.Sql("UPDATE \"FeePayments\" SET \"Provider\" = 0 WHERE \"Method\" = 'Online'");

            migrationBuilder.AddColumn<int>(
                name: "Provider",
                table: "AdmissionFormPayments",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // Called only after both backfills, so existing rows already hold their values.
            migrationBuilder.DropBackfillDefaults("AdmissionFormPayments", "Provider");
            migrationBuilder.DropBackfillDefaults("Invoices", "Type");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping loses the backfilled values; running Up again recomputes them from
            // OnboardingRequestId and Method.
            migrationBuilder.DropColumn(
                name: "LastHubtelCommissionInvoicedAt",
                table: "Schools");

            migrationBuilder.DropColumn(
                name: "Type",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "Provider",
                table: "FeePayments");

            migrationBuilder.DropColumn(
                name: "Provider",
                table: "AdmissionFormPayments");
        }
    }
}
