using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddSchoolWallet : Migration
    {

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Entries go first; they are dropped before wallets so no reference into SchoolWallets
            // remains when that table is removed.
            migrationBuilder.DropTable(
                name: "SchoolWalletEntries");

            migrationBuilder.DropTable(
                name: "SchoolWallets");
        }
    }
}
