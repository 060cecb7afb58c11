using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261008100000_AddAssessAutoSaveAndLongerShortId")]
    public partial class AddAssessAutoSaveAndLongerShortId : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing sittings get false here, which lets the column be created NOT NULL.
            migrationBuilder.AddColumn<bool>(
                name: "AutoSave",
                table: "AssessSittings",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Widening from 8 to 16 characters keeps every stored ShortId as it is.
            migrationBuilder.AlterColumn<string>(
                name: "ShortId",
                table: "AssessSittings",
                type: "character varying(16)",
                maxLength: 16,
                nullable: false,
                oldClrType: typeof(string),
                oldType: "character varying(8)",
                oldMaxLength: 8);

            // Placed after the AddColumn above because it names the AutoSave column.
            migrationBuilder.DropBackfillDefaults("AssessSittings", "AutoSave");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "AutoSave",
                table: "AssessSittings");

            // PostgreSQL rejects this narrowing if any ShortId is longer than 8 characters, so
            // Down fails until those values are shortened.
            migrationBuilder.AlterColumn<string>(
                name: "ShortId",
                table: "AssessSittings",
                type: "character varying(8)",
                maxLength: 8,
                nullable: false,
                oldClrType: typeof(string),
                oldType: "character varying(16)",
                oldMaxLength: 16);
        }
    }
}
