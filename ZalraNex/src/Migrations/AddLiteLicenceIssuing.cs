/*
 * Adds three columns to the LiteLicences table when applied and drops the same three when
 * reverted, so Up and Down mirror each other and the schema can move in either direction.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261104154747_AddLiteLicenceIssuing")]
    public partial class AddLiteLicenceIssuing : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both IssuedBy and Note are nullable, so existing licence rows simply get null and
            // need no backfill.
            migrationBuilder.AddColumn<string>(
                name: "IssuedBy",
                table: "LiteLicences",
                type: "character varying(200)",
                maxLength: 200,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Note",
                table: "LiteLicences",
                type: "character varying(500)",
                maxLength: 500,
                nullable: true);

            // Source is non-nullable, so existing rows must get a value; the default "Purchase"
            // fills every existing row and any insert that omits the column.
            migrationBuilder.AddColumn<string>(
                name: "Source",
                table: "LiteLicences",
                type: "character varying(16)",
                maxLength: 16,
                nullable: false,
                defaultValue: "Purchase");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns deletes their stored values, so reverting and reapplying
            // leaves IssuedBy and Note null and Source reset to "Purchase".
            migrationBuilder.DropColumn(
                name: "IssuedBy",
                table: "LiteLicences");

            migrationBuilder.DropColumn(
                name: "Note",
                table: "LiteLicences");

            migrationBuilder.DropColumn(
                name: "Source",
                table: "LiteLicences");
        }
    }
}
