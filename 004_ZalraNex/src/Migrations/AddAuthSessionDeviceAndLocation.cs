#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260824185026_AddAuthSessionDeviceAndLocation")]
    public partial class AddAuthSessionDeviceAndLocation : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // All seven columns are nullable with no default, so adding them leaves existing
            // auth_sessions rows valid and needs no backfill; rows created before this migration
            // read null for every device and location field.
            migrationBuilder.AddColumn<string>(
                name: "city",
                table: "auth_sessions",
                type: "text",
                nullable: true);

            // Capped at two characters, so a longer value fails on insert rather than being
            // truncated; the other text columns have no length limit.
            migrationBuilder.AddColumn<string>(
                name: "country_code",
                table: "auth_sessions",
                type: "character varying(2)",
                maxLength: 2,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "device_address",
                table: "auth_sessions",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "device_name",
                table: "auth_sessions",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "device_os",
                table: "auth_sessions",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "device_survey_label",
                table: "auth_sessions",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "region",
                table: "auth_sessions",
                type: "text",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns discards any device and location data stored since Up ran;
            // rolling back and reapplying brings the columns back empty.
            migrationBuilder.DropColumn(
                name: "city",
                table: "auth_sessions");

            // Up and Down must name the same columns on the same table, or a rollback leaves
            // columns behind or fails on one that was never added.
            migrationBuilder.DropColumn(
                name: "country_code",
                table: "auth_sessions");

            migrationBuilder.DropColumn(
                name: "device_address",
                table: "auth_sessions");

            migrationBuilder.DropColumn(
                name: "device_name",
                table: "auth_sessions");

            migrationBuilder.DropColumn(
                name: "device_os",
                table: "auth_sessions");

            migrationBuilder.DropColumn(
                name: "device_survey_label",
                table: "auth_sessions");

            migrationBuilder.DropColumn(
                name: "region",
                table: "auth_sessions");
        }
    }
}
