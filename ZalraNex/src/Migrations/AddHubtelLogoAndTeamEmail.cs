/*
 * Schema migration that adds four required text columns to the SchoolHubtelAccounts table and
 * removes them again on rollback. Up adds each column with an empty-string default, then passes
 * the table and the same four column names to DropBackfillDefaults. Down drops the four columns.
 * The Migration attribute's identifier sets where this step runs among the context's migrations.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20260815091407_AddHubtelLogoAndTeamEmail")]
    public partial class AddHubtelLogoAndTeamEmail : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so existing rows need a value when it is added; the
            // empty-string default fills them, and the three calls below repeat this pattern.
            migrationBuilder.AddColumn<string>(
                name: "HubtelTeamEmail",
                table: "SchoolHubtelAccounts",
                type: "text",
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddColumn<string>(
                name: "LogoContentType",
                table: "SchoolHubtelAccounts",
                type: "text",
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddColumn<string>(
                name: "LogoFileName",
                table: "SchoolHubtelAccounts",
                type: "text",
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddColumn<string>(
                name: "LogoFileUrl",
                table: "SchoolHubtelAccounts",
                type: "text",
                nullable: false,
                defaultValue: "");

            // This call comes after all four AddColumn calls, so every column it names already
            // exists when it runs.
            migrationBuilder.DropBackfillDefaults("SchoolHubtelAccounts", "HubtelTeamEmail", "LogoContentType", "LogoFileName", "LogoFileUrl");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rollback removes the columns outright, so any values written to them since Up ran
            // are lost.
            migrationBuilder.DropColumn(
                name: "HubtelTeamEmail",
                table: "SchoolHubtelAccounts");

            migrationBuilder.DropColumn(
                name: "LogoContentType",
                table: "SchoolHubtelAccounts");

            migrationBuilder.DropColumn(
                name: "LogoFileName",
                table: "SchoolHubtelAccounts");

            migrationBuilder.DropColumn(
                name: "LogoFileUrl",
                table: "SchoolHubtelAccounts");
        }
    }
}
