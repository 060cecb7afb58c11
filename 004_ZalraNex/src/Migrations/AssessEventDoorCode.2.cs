using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261012090051_AssessEventDoorCode")]
    public partial class AssessEventDoorCode : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows get null and need no default. The explicit text type
            // means PostgreSQL stores any length; the 120 limit is recorded only in the model.
            migrationBuilder.AddColumn<string>(
                name: "DoorCode",
                schema: "public",
                table: "AssessEvent",
                type: "text",
                maxLength: 120,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored door code; re-applying Up brings the
            // column back empty.
            migrationBuilder.DropColumn(
                name: "DoorCode",
                schema: "public",
                table: "AssessEvent");
        }
    }
}
