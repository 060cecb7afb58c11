using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261001100000_AddSchoolSmsLowBalanceAlert")]
    public partial class AddSchoolSmsLowBalanceAlert : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<int>(
                name: "SmsLowBalanceAlertThreshold",
                table: "Schools",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "SmsLowBalanceAlertSent",
                table: "Schools",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.DropBackfillDefaults("Schools", "SmsLowBalanceAlertSent");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "SmsLowBalanceAlertThreshold",
                table: "Schools");

            migrationBuilder.DropColumn(
                name: "SmsLowBalanceAlertSent",
                table: "Schools");
        }
    }
}
