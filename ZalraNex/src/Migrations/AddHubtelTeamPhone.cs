using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260815092802_AddHubtelTeamPhone")]
    public partial class AddHubtelTeamPhone : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is NOT NULL, so existing account rows are filled with the default. Its
            // type is unbounded text, not a sized varchar.
            migrationBuilder.AddColumn<string>(
                name: "HubtelTeamPhone",
                table: "SchoolHubtelAccounts",
                type: "text",
                nullable: false,
                defaultValue: "");

            // This names the column added above, so it must run after it.
            migrationBuilder.DropBackfillDefaults("SchoolHubtelAccounts", "HubtelTeamPhone");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "HubtelTeamPhone",
                table: "SchoolHubtelAccounts");
        }
    }
}
