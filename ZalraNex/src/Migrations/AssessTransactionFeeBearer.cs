using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations;

/// <inheritdoc />
// Transaction-fee bearer (who-pays). By default the TestTaker pays the fee on
// top of the amount; the Organisation may instead absorb it. Payments also
// record the amount credited and whether the Organisation paid the fee.
[DbContext(typeof(AppDbContext))]
[Migration("20261010092810_AssessTransactionFeeBearer")]
public partial class AssessTransactionFeeBearer : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Existing sittings get false, so they keep the default where the TestTaker pays the fee
        // on top of the amount.
        migrationBuilder.AddColumn<bool>(
            name: "OrganisationPaysFee",
            table: "AssessSittings",
            type: "boolean",
            nullable: false,
            defaultValue: false);

        // Added as non-null with 0 so existing rows are valid at once; the UPDATE below then
        // replaces that 0 with the amount charged.
        migrationBuilder.AddColumn<long>(
            name: "CreditMinor",
            table: "AssessPayments",
            type: "bigint",
            nullable: false,
            defaultValue: 0L);

        // False for existing payments, matching the sittings default where the Organisation did
        // not absorb the fee.
        migrationBuilder.AddColumn<bool>(
            name: "OrganisationPaidFee",
            table: "AssessPayments",
            type: "boolean",
            nullable: false,
            defaultValue: false);

        // Existing payments: the credit is the amount charged.
        migrationBuilder.Sql(
            "UPDATE \"AssessPayments\" "
            + "SET \"CreditMinor\" = \"AmountMinor\" "
            + "WHERE \"CreditMinor\" = 0;",
            suppressTransaction: false);

        migrationBuilder.DropBackfillDefaults("AssessPayments", "CreditMinor", "OrganisationPaidFee");
        migrationBuilder.DropBackfillDefaults("AssessSittings", "OrganisationPaysFee");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Down drops the three columns and their data, so credits and fee bearers recorded after
        // Up are lost.
        migrationBuilder.DropColumn(
            name: "OrganisationPaysFee",
            table: "AssessSittings");

        migrationBuilder.DropColumn(
            name: "CreditMinor",
            table: "AssessPayments");

        migrationBuilder.DropColumn(
            name: "OrganisationPaidFee",
            table: "AssessPayments");
    }
}
