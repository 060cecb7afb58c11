using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations;

/// <inheritdoc />
[DbContext(typeof(AppDbContext))]
[Migration("20261103090813_AssessInvoices")]
public partial class AssessInvoices : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Matches on the status column itself, so every invoice row holding "Assessada" is
        // rewritten, not a single keyed row. If no row matches, nothing changes.
        migrationBuilder.UpdateData(
            table: "invoices",
            keyColumn: "status",
            keyValue: "Assessada",
            column: "status",
            value: "Avaliada");

        // The old and new values do not overlap, so these two updates can run in either order.
        migrationBuilder.UpdateData(
            table: "invoices",
            keyColumn: "status",
            keyValue: "NaoAssessada",
            column: "status",
            value: "NaoAvaliada");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Any row already holding "Avaliada" before Up also becomes "Assessada" here.
        migrationBuilder.UpdateData(
            table: "invoices",
            keyColumn: "status",
            keyValue: "Avaliada",
            column: "status",
            value: "Assessada");

        migrationBuilder.UpdateData(
            table: "invoices",
            keyColumn: "status",
            keyValue: "NaoAvaliada",
            column: "status",
            value: "NaoAssessada");
    }
}
