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
            // The column is non-nullable, so existing ChurchConfigurations rows need a value when
            // it is added; defaultValue false fills them, leaving the position hidden until a
            // church turns it on.
            migrationBuilder.AddColumn<bool>(
                name: "ShowPosition",
                table: "ChurchConfigurations",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every church's stored ShowPosition choice; re-applying
            // Up restores it as false for all rows.
            migrationBuilder.DropColumn(
                name: "ShowPosition",
                table: "ChurchConfigurations");
        }
    }
}
