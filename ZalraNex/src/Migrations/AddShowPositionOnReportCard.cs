/*
 * Migration that adds a required boolean ShowPositionOnReportCard column to Schools in Up and
 * drops it in Down.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20260826161348_AddShowPositionOnReportCard")]
    public partial class AddShowPositionOnReportCard : Migration
    {
        public AddShowPositionOnReportCard()
        {
        }

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so existing Schools rows need a value: defaultValue true
            // fills them and turns the flag on for them.
            migrationBuilder.AddColumn<bool>(
                name: "ShowPositionOnReportCard",
                table: "Schools",
                type: "boolean",
                nullable: false,
                defaultValue: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards each school's stored value, so running Up again sets
            // every row back to true.
            migrationBuilder.DropColumn(
                name: "ShowPositionOnReportCard",
                table: "Schools");
        }
    }
}
