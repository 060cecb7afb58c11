/*
 * Adds admin email and phone columns to Schools and to SchoolOnboardingRequests, all optional
 * except the email on onboarding requests, which is required; Down drops all four columns.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AddSchoolAdminContact : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both Schools columns are nullable, so existing schools start without contact
            // details; the same 256 and 50 character limits apply on both tables.
            migrationBuilder.AddColumn<string>(
                name: "AdminEmail",
                table: "Schools",
                type: "character varying(256)",
                maxLength: 256,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "AdminPhone",
                table: "Schools",
                type: "character varying(50)",
                maxLength: 50,
                nullable: true);

            // Existing onboarding requests get an empty string through this default, so the NOT
            // NULL column can be added to a table that already has rows.
            migrationBuilder.AddColumn<string>(
                name: "AdminEmail",
                table: "SchoolOnboardingRequests",
                type: "character varying(256)",
                maxLength: 256,
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddColumn<string>(
                name: "AdminPhone",
                table: "SchoolOnboardingRequests",
                type: "character varying(50)",
                maxLength: 50,
                nullable: true);

            // Removes that default once the rows are filled, so from then on each new onboarding
            // request must supply an email value itself.
            migrationBuilder.DropBackfillDefaults("SchoolOnboardingRequests", "AdminEmail");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "AdminEmail",
                table: "Schools");

            migrationBuilder.DropColumn(
                name: "AdminPhone",
                table: "Schools");

            migrationBuilder.DropColumn(
                name: "AdminEmail",
                table: "SchoolOnboardingRequests");

            migrationBuilder.DropColumn(
                name: "AdminPhone",
                table: "SchoolOnboardingRequests");
        }
    }
}
