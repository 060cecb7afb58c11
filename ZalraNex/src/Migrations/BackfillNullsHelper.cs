using Microsoft.EntityFrameworkCore.Migrations;

namespace ZalraNex.Migrations;

/// <summary>
/// A NOT NULL column added to a table that may already hold rows is added with a default so those
/// rows get a value. Where the model declares no default, the default is dropped again right after,
/// so the column ends up as the model describes it and as a fresh database would have it.
/// </summary>
public static class BackfillNullsHelper
{
    public static void DropBackfillDefaults(this MigrationBuilder migrationBuilder, string table, params string[] columns)
    {
        foreach (var column in columns)
        {
            migrationBuilder.Sql($"ALTER TABLE \"{table}\" ALTER COLUMN \"{column}\" DROP DEFAULT;");
        }
    }
}
