using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using ZalraNex.Database;

namespace ZalraNex.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20260924091314_AddOnboardingToursSeenToSchoolUser")]
public partial class AddOnboardingToursSeenToSchoolUser : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Existing school users get an empty array, so every tour counts as unseen and the column
        // never holds null.
        migrationBuilder.AddColumn<string[]>(
            name: "OnboardingToursSeen",
            table: "SchoolUsers",
            type: "text[]",
            nullable: false,
            defaultValue: new string[0]);

        // Must follow AddColumn, as it names the column created there.
        migrationBuilder.DropBackfillDefaults("SchoolUsers", "OnboardingToursSeen");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropColumn(
            name: "OnboardingToursSeen",
            table: "SchoolUsers");
    }
}
