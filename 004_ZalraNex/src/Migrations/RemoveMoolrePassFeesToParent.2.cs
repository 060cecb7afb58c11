using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261104140048_RemoveMoolrePassFeesToParent")]
    public partial class RemoveMoolrePassFeesToParent : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored fee amount, so reverting cannot recover
            // them.
            migrationBuilder.DropColumn(
                name: "PaymentProviderFees",
                table: "Transaction");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Restoring the column brings back no fee data; every existing row gets 0. Without a
            // default, adding a non-nullable column to a populated table would fail. numeric(18,6)
            // allows 12 integer digits and 6 decimals.
            migrationBuilder.AddColumn<decimal>(
                name: "PaymentProviderFees",
                table: "Transaction",
                type: "numeric(18,6)",
                precision: 18,
                scale: 6,
                nullable: false,
                defaultValue: 0m);
        }
    }
}
