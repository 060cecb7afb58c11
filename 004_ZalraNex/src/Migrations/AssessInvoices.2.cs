using System.Numerics;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using NpgsqlTypes;
using ZalraNex.Database;

#pragma warning disable CA1861

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AssessInvoices : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these tables deletes every invoice row. Reapplying Up recreates the tables
            // empty.
            migrationBuilder.DropTable(
                name: "AssessInvoiceLines");

            migrationBuilder.DropTable(
                name: "AssessInvoiceNumberCounters");

            migrationBuilder.DropTable(
                name: "AssessInvoicePayments");

            migrationBuilder.DropTable(
                name: "AssessInvoices");

            // This index includes InvoiceId, so it is dropped before that column is removed below.
            migrationBuilder.DropIndex(
                name: "IX_AssessPayments_InvoiceId_Status",
                table: "AssessPayments");

            // The per-plan and per-organization invoice settings are lost. Reapplying Up does not
            // restore earlier values.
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

            // Narrows Mode from varchar(24) to varchar(12). PostgreSQL rejects this change if any
            // stored Mode value is longer than 12 characters, so such rows must be shortened or
            // removed before rolling back.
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
