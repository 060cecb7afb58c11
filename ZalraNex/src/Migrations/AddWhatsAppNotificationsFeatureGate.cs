using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20260926170452_AddWhatsAppNotificationsFeatureGate")]
    public partial class AddWhatsAppNotificationsFeatureGate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Non-nullable with a default, so every existing plan row is filled with false when
            // the column is added.
            migrationBuilder.AddColumn<bool>(
                name: "WhatsAppNotificationsEnabled",
                table: "Plans",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Nullable with no default, so existing schools get null here.
            migrationBuilder.AddColumn<bool>(
                name: "WhatsAppNotificationsEnabledOverride",
                table: "Schools",
                type: "boolean",
                nullable: true);

            // Runs after the AddColumn above. The column named is the only non-nullable one added
            // here with a defaultValue.
            migrationBuilder.DropBackfillDefaults("Plans", "WhatsAppNotificationsEnabled");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "WhatsAppNotificationsEnabled",
                table: "Plans");

            migrationBuilder.DropColumn(
                name: "WhatsAppNotificationsEnabledOverride",
                table: "Schools");
        }
    }
}
