/*
 * Schema migration that adds a nullable door-code hash and its expiry time to AssessEvents, with
 * Down removing both columns to restore the previous table shape.
 */
using System;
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
            // Nullable, so existing rows receive no expiry and need no default value.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "DoorCodeExpiresAt",
                table: "AssessEvents",
                type: "timestamp with time zone",
                nullable: true);

            // Also nullable, so existing rows migrate with no stored hash.
            migrationBuilder.AddColumn<string>(
                name: "DoorCodeHash",
                table: "AssessEvents",
                type: "text",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards any stored expiry values along with the column.
            migrationBuilder.DropColumn(
                name: "DoorCodeExpiresAt",
                table: "AssessEvents");

            migrationBuilder.DropColumn(
                name: "DoorCodeHash",
                table: "AssessEvents");
        }
    }
}
