/*
 * Adds a non-nullable boolean TwoFactorRequired column to PlatformUsers in Up and drops it in
 * Down, with the attributes binding the migration to AppDbContext.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20260824154123_AddPlatformAdminTwoFactorRequired")]
    public partial class AddPlatformAdminTwoFactorRequired : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being non-nullable, the column needs a default, so existing rows get true.
            migrationBuilder.AddColumn<bool>(
                name: "TwoFactorRequired",
                table: "PlatformUsers",
                type: "boolean",
                nullable: false,
                defaultValue: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards stored values, and rerunning Up resets every row to true.
            migrationBuilder.DropColumn(
                name: "TwoFactorRequired",
                table: "PlatformUsers");
        }
    }
}
