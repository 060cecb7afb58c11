#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260926180000_AddStaffWhatsAppNumber")]
    public partial class AddStaffWhatsAppNumber : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing staff get null. Plain text has no length limit,
            // unlike the length-capped phone columns elsewhere.
            migrationBuilder.AddColumn<string>(
                name: "WhatsAppNumber",
                table: "Staff",
                type: "text",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back loses every stored WhatsApp number.
            migrationBuilder.DropColumn(
                name: "WhatsAppNumber",
                table: "Staff");
        }
    }
}
