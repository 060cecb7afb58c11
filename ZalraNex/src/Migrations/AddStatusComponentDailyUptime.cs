/*
 * Adds a PostgreSQL table that keeps, per status page component and calendar day, a total sample
 * count plus one count for each of five statuses. Rows hang off StatusPageComponents through a
 * cascading foreign key, and a unique index allows one row per component and date. Down reverses
 * Up by dropping the whole table.
 */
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
            // The schema does not require TotalSamples to equal the sum of the five per-status
            // counts. Date holds only a calendar day, and UpdatedAt stays null until a row is
            // changed.
            migrationBuilder.CreateTable(
                name: "StatusComponentDailyUptimes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    StatusPageComponentId = table.Column<Guid>(type: "uuid", nullable: false),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    TotalSamples = table.Column<int>(type: "integer", nullable: false),
                    OperationalSamples = table.Column<int>(type: "integer", nullable: false),
                    DegradedPerformanceSamples = table.Column<int>(type: "integer", nullable: false),
                    PartialOutageSamples = table.Column<int>(type: "integer", nullable: false),
                    MajorOutageSamples = table.Column<int>(type: "integer", nullable: false),
                    MaintenanceSamples = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Rows are keyed by their own Guid, so the component and date pair is kept
                    // unique by the index below.
                    table.PrimaryKey("PK_StatusComponentDailyUptimes", x => x.Id);
                    // Cascade means deleting a component also deletes all of its daily rows.
                    table.ForeignKey(
                        name: "FK_StatusComponentDailyUptimes_StatusPageComponents_StatusPage~",
                        column: x => x.StatusPageComponentId,
                        principalTable: "StatusPageComponents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // A second insert for the same component and date fails, so a writer must update that
            // day's existing row.
            migrationBuilder.CreateIndex(
                name: "IX_StatusComponentDailyUptimes_StatusPageComponentId_Date",
                table: "StatusComponentDailyUptimes",
                columns: new[] { "StatusPageComponentId", "Date" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its key, foreign key and index, and every stored
            // count is lost.
            migrationBuilder.DropTable(
                name: "StatusComponentDailyUptimes");
        }
    }
}
