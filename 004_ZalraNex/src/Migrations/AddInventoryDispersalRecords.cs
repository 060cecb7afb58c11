using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddInventoryDispersalRecords : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverting this migration drops the table outright, so every stored dispersal record
            // is lost; nothing is copied elsewhere first.
            migrationBuilder.DropTable(
                name: "InventoryDispersalRecords");
        }
    }
}
