/*
 * Migration that removes the boolean MoolrePassFeesToParent column from the Schools table when
 * applied, and re-adds it when reverted.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261104140048_RemoveMoolrePassFeesToParent")]
    public partial class RemoveMoolrePassFeesToParent : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored value, so reverting cannot bring them
            // back.
            migrationBuilder.DropColumn(
                name: "MoolrePassFeesToParent",
                table: "Schools");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The column comes back as non-nullable with default false, so every existing row gets
            // false instead of its former value.
            migrationBuilder.AddColumn<bool>(
                name: "MoolrePassFeesToParent",
                table: "Schools",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }
    }
}
