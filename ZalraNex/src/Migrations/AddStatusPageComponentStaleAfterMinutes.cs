/*
 * Adds a nullable integer column StaleAfterMinutes to the StatusPageComponents table when the
 * migration is applied, and drops it again when the migration is reverted, so the two methods
 * mirror each other.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260914145827_AddStatusPageComponentStaleAfterMinutes")]
    public partial class AddStatusPageComponentStaleAfterMinutes : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows get null and no default value is needed.
            migrationBuilder.AddColumn<int>(
                name: "StaleAfterMinutes",
                table: "StatusPageComponents",
                type: "integer",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverting discards every value stored in this column.
            migrationBuilder.DropColumn(
                name: "StaleAfterMinutes",
                table: "StatusPageComponents");
        }
    }
}
