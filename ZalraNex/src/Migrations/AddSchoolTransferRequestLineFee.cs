/*
 * Adds a non-nullable bigint FeeMinor column to SchoolTransferRequestLines on upgrade and drops it
 * on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20260927092449_AddSchoolTransferRequestLineFee")]
    public partial class AddSchoolTransferRequestLineFee : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of 0 fills existing rows, so the non-null column can be added to a table
            // that already holds data.
            migrationBuilder.AddColumn<long>(
                name: "FeeMinor",
                table: "SchoolTransferRequestLines",
                type: "bigint",
                nullable: false,
                defaultValue: 0L);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any values stored since Up ran.
            migrationBuilder.DropColumn(
                name: "FeeMinor",
                table: "SchoolTransferRequestLines");
        }
    }
}
