/*
 * Adds a nullable boolean PayrollEnabledOverride column to SchoolOnboardingRequests, and Down
 * drops it again, so rolling back discards any values stored there.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    public partial class AddPayrollEnabledOverrideToOnboarding : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable and has no default, existing rows receive null when
            // it is added.
            migrationBuilder.AddColumn<bool>(
                name: "PayrollEnabledOverride",
                table: "SchoolOnboardingRequests",
                type: "boolean",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "PayrollEnabledOverride",
                table: "SchoolOnboardingRequests");
        }
    }
}
