/*
 * Adds a non-nullable boolean flag to assessment sittings and a matching default flag to
 * assessment organizations, and Down removes both columns again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations;

/// <inheritdoc />
[DbContext(typeof(AppDbContext))]
[Migration("20261012184132_AddAssessSittingRequireSafeExamBrowser")]
public partial class AddAssessSittingRequireSafeExamBrowser : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The column is NOT NULL with a default of false, so every existing sitting row is given
        // false when the column is created.
        migrationBuilder.AddColumn<bool>(
            name: "RequireSafeExamBrowser",
            table: "AssessSittings",
            type: "boolean",
            nullable: false,
            defaultValue: false);

        migrationBuilder.AddColumn<bool>(
            name: "DefaultRequireSafeExamBrowser",
            table: "AssessOrganizations",
            type: "boolean",
            nullable: false,
            defaultValue: false);

        // These calls run only after both AddColumn steps, so the named columns exist and existing
        // rows already hold false.
        migrationBuilder.DropBackfillDefaults("AssessOrganizations", "DefaultRequireSafeExamBrowser");
        migrationBuilder.DropBackfillDefaults("AssessSittings", "RequireSafeExamBrowser");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the columns discards every stored flag value, so running Up again starts all
        // rows at false.
        migrationBuilder.DropColumn(
            name: "RequireSafeExamBrowser",
            table: "AssessSittings");

        migrationBuilder.DropColumn(
            name: "DefaultRequireSafeExamBrowser",
            table: "AssessOrganizations");
    }
}
