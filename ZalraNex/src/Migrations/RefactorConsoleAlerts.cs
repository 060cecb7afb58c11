using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ZalraNex.Database;


#nullable disable

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20260823131333_RefactorConsoleAlerts")]
    public partial class RefactorConsoleAlerts : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Non-null with an empty-string default, so existing alerts get a value when the
            // column is added.
            migrationBuilder.AddColumn<string>(
                name: "DispatchStatus",
                table: "Alerts",
                type: "character varying(20)",
                maxLength: 20,
                nullable: false,
                defaultValue: "");

            // Existing alerts start with a count of 0.
            migrationBuilder.AddColumn<int>(
                name: "RecipientCount",
                table: "Alerts",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // Nullable, so existing alerts carry no send time.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "SentAt",
                table: "Alerts",
                type: "timestamp with time zone",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Alerts_CreatedAt",
                table: "Alerts",
                column: "CreatedAt");

            migrationBuilder.CreateIndex(
                name: "IX_Alerts_DispatchStatus",
                table: "Alerts",
                column: "DispatchStatus");

            migrationBuilder.CreateIndex(
                name: "IX_Alerts_TargetType",
                table: "Alerts",
                column: "TargetType");

            // Called last, once both non-null columns exist and every existing row holds its
            // backfill value.
            migrationBuilder.DropBackfillDefaults("Alerts", "DispatchStatus", "RecipientCount");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Indexes are dropped before their columns. Dropping a column also removes its index,
            // so a DropIndex afterwards would fail.
            migrationBuilder.DropIndex(
                name: "IX_Alerts_CreatedAt",
                table: "Alerts");

            migrationBuilder.DropIndex(
                name: "IX_Alerts_DispatchStatus",
                table: "Alerts");

            migrationBuilder.DropIndex(
                name: "IX_Alerts_TargetType",
                table: "Alerts");

            // Dispatch status, counts and send times are lost and are not restored if Up runs
            // again.
            migrationBuilder.DropColumn(
                name: "DispatchStatus",
                table: "Alerts");

            migrationBuilder.DropColumn(
                name: "RecipientCount",
                table: "Alerts");

            migrationBuilder.DropColumn(
                name: "SentAt",
                table: "Alerts");
        }
    }
}
