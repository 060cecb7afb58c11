/*
 * Adds two required boolean columns, a per-sitting print flag and an organization-level default,
 * giving existing rows false, and drops both columns again on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations;

/// <inheritdoc />
[DbContext(typeof(ZalraNex.Database.AppDbContext))]
[Migration("20261008190624_AddAssessResultPrint")]
public partial class AddAssessResultPrint : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The column is non-nullable, so rows already in the table need a value, and they all
        // receive false.
        migrationBuilder.AddColumn<bool>(
            name: "AllowResultPrint",
            table: "AssessSittings",
            type: "boolean",
            nullable: false,
            defaultValue: false);

        migrationBuilder.AddColumn<bool>(
            name: "DefaultAllowResultPrint",
            table: "AssessOrganizations",
            type: "boolean",
            nullable: false,
            defaultValue: false);

        // This call comes after both AddColumn calls, so both columns already exist when it runs.
        migrationBuilder.DropBackfillDefaults("AssessOrganizations", "DefaultAllowResultPrint");
        migrationBuilder.DropBackfillDefaults("AssessSittings", "AllowResultPrint");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Rolling back discards any stored flag values, and re-applying the migration starts every
        // row at false again.
        migrationBuilder.DropColumn(
            name: "AllowResultPrint",
            table: "AssessSittings");

        migrationBuilder.DropColumn(
            name: "DefaultAllowResultPrint",
            table: "AssessOrganizations");
    }
}
