using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260914160021_AddStatusComponentDailyUptime")]
    public partial class AddStatusComponentDailyUptime : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each Uptime column is an int count per state. UptimeTotalSeconds suggests seconds,
            // and a full day is 86400, which fits easily in integer.
            migrationBuilder.CreateTable(
                name: "StatusComponentDailyUptimes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    StatusPageComponentId = table.Column<Guid>(type: "uuid", nullable: false),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    UptimeOperational = table.Column<int>(type: "integer", nullable: false),
                    UptimeDegradedPerformance = table.Column<int>(type: "integer", nullable: false),
                    UptimePartialOutage = table.Column<int>(type: "integer", nullable: false),
                    UptimeMajorOutage = table.Column<int>(type: "integer", nullable: false),
                    UptimeMaintenance = table.Column<int>(type: "integer", nullable: false),
                    UptimeTotalSeconds = table.Column<int>(type: "integer", nullable: false),
                    CalculatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StatusComponentDailyUptimes", x => x.Id);
                    // The constraint name is cut off with a tilde because PostgreSQL limits
                    // identifiers to 63 bytes. Cascade deletes a component's daily rows when the
                    // component is deleted.
                    table.ForeignKey(
                        name: "FK_StatusComponentDailyUptimes_StatusPageComponents_StatusPage~",
                        column: x => x.StatusPageComponentId,
                        principalTable: "StatusPageComponents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The unique pair allows only one row per component per calendar day, so recalculating
            // a day must update the existing row rather than insert a second one.
            migrationBuilder.CreateIndex(
                name: "IX_StatusComponentDailyUptimes_StatusPageComponentId_Date",
                table: "StatusComponentDailyUptimes",
                columns: new[] { "StatusPageComponentId", "Date" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table removes its indexes and foreign key with it, so no separate drop
            // calls are needed; all stored daily uptime rows are lost.
            migrationBuilder.DropTable(
                name: "StatusComponentDailyUptimes");
        }
    }
}
