/*
 * Entity Framework Core migration that adds a nullable text column for the initiating actor's name
 * to the transactions table, and removes it again on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260921183705_AddHubtelTransactionInitiatedByActorName")]
    public partial class AddHubtelTransactionInitiatedByActorName : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows simply hold null and no default value is needed.
            migrationBuilder.AddColumn<string>(
                name: "InitiatedByActorName",
                table: "HubtelTransactions",
                type: "text",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column deletes any names already stored, so rolling back loses that
            // data.
            migrationBuilder.DropColumn(
                name: "InitiatedByActorName",
                table: "HubtelTransactions");
        }
    }
}
