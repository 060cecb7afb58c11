#pragma warning disable CA1062
#pragma warning disable CA1814 // Prefer jagged arrays

using Microsoft.EntityFrameworkCore.Migrations;

namespace ZalraNex.Migrations;

/// <inheritdoc />
public partial class AddAssessAttemptsAndIntegritySettings : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Drops answers first, then attempt details, then attempts, so child tables go before any
        // table they might reference by foreign key; reordering could fail on constraint checks.
        migrationBuilder.DropTable(
            name: "AssessAnswers");

        migrationBuilder.DropTable(
            name: "AssessAttemptDetails");

        migrationBuilder.DropTable(
            name: "AssessAttempts");

        // Dropping these columns discards their stored integrity settings; rerunning Up re-adds
        // them without the old values.
        migrationBuilder.DropColumn(
            name: "BlockCopyPaste",
            table: "AssessSittings");

        migrationBuilder.DropColumn(
            name: "MaxTabSwitches",
            table: "AssessSittings");

        migrationBuilder.DropColumn(
            name: "NavigationMode",
            table: "AssessSittings");

        migrationBuilder.DropColumn(
            name: "RequireFullscreen",
            table: "AssessSittings");
    }
}
