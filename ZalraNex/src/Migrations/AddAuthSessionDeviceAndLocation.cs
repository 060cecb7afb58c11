/*
 * Schema change that adds two optional text columns, DeviceName and Location, to AuthSessions, and
 * drops them again on rollback; Up and Down mirror each other.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260824185026_AddAuthSessionDeviceAndLocation")]
    public partial class AddAuthSessionDeviceAndLocation : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing session rows need no default value and simply hold null here.
            migrationBuilder.AddColumn<string>(
                name: "DeviceName",
                table: "AuthSessions",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Location",
                table: "AuthSessions",
                type: "text",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored device name, so a rollback loses that
            // data.
            migrationBuilder.DropColumn(
                name: "DeviceName",
                table: "AuthSessions");

            // Stored locations are lost the same way.
            migrationBuilder.DropColumn(
                name: "Location",
                table: "AuthSessions");
        }
    }
}
