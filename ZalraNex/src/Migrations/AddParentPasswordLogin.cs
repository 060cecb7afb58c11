using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260813114608_AddParentPasswordLogin")]
    public partial class AddParentPasswordLogin : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing parents get false, so password login stays off until it is enabled for each
            // parent.
            migrationBuilder.AddColumn<bool>(
                name: "IsPasswordEnabled",
                table: "Parents",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Nullable, so parents without a password keep null here.
            migrationBuilder.AddColumn<string>(
                name: "PasswordHash",
                table: "Parents",
                type: "character varying(200)",
                maxLength: 200,
                nullable: true);

            // Must follow AddColumn, since it names the column created there.
            migrationBuilder.DropBackfillDefaults("Parents", "IsPasswordEnabled");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "IsPasswordEnabled",
                table: "Parents");

            migrationBuilder.DropColumn(
                name: "PasswordHash",
                table: "Parents");
        }
    }
}
