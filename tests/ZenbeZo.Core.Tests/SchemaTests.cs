/*
 * Checks how the encrypted store handles its schema. EnsureSchemaAsync brings a new file to the
 * model with no pending migrations, and a second run changes nothing. A file opens only with its
 * key. Probing a folder that has no file neither opens it nor creates one. SchemaAsync snapshots
 * sqlite_master and the migration history as text so two runs can be compared.
 */
using Microsoft.EntityFrameworkCore;
using ZenbeZo.Core.Data;

namespace ZenbeZo.Core.Tests;

public class SchemaTests
{
    [Fact]
    public async Task A_new_store_file_reaches_the_model_and_a_second_run_changes_nothing()
    {
        using var store = new LiteStore();
        Directory.CreateDirectory(store.Paths.Root);
        var key = System.Security.Cryptography.RandomNumberGenerator.GetBytes(32);

        await using (var db = LiteDatabase.Open(store.Paths, key))
        {
            await LiteDatabase.EnsureSchemaAsync(db);
        }

        var first = await SchemaAsync(store.Paths, key);
        await using (var db = LiteDatabase.Open(store.Paths, key))
        {
            var tables = db.Model.GetEntityTypes().Select(t => t.GetTableName()!).Distinct().ToList();
            // Every table the model maps must appear in the snapshot, whose lines read as type,
            // name, a colon, then the SQL.
            Assert.All(tables, t => Assert.Contains($"table {t}:", first));
            Assert.Empty(await db.Database.GetPendingMigrationsAsync());

            await LiteDatabase.EnsureSchemaAsync(db);
        }

        // Equal snapshots mean the second EnsureSchemaAsync altered no table or index and recorded
        // no new migration.
        Assert.Equal(first, await SchemaAsync(store.Paths, key));
    }

    [Fact]
    public async Task The_file_does_not_open_without_its_key()
    {
        using var store = await new LiteStore().SetUpAsync();

        Assert.True(await LiteDatabase.CanOpenAsync(store.Paths, store.Key));
        // A different key must fail to open the file.
        Assert.False(await LiteDatabase.CanOpenAsync(store.Paths, new byte[32]));
    }

    [Fact]
    public async Task A_folder_without_the_file_does_not_open_and_stays_empty()
    {
        using var store = new LiteStore();
        Directory.CreateDirectory(store.Paths.Root);

        Assert.False(await LiteDatabase.CanOpenAsync(store.Paths, new byte[32]));
        // Probing must not create the database file as a side effect.
        Assert.False(File.Exists(store.Paths.DatabasePath));
    }

    private static async Task<string> SchemaAsync(LiteStorePaths paths, byte[] key)
    {
        await using var db = LiteDatabase.Open(paths, key);
        // Aliasing the column to Value lets SqlQueryRaw map a single string column, and the ORDER
        // BY makes the text stable between runs.
        var schema = await db.Database.SqlQueryRaw<string>(
                "SELECT type || ' ' || name || ': ' || coalesce(sql, '') AS \"Value\" FROM sqlite_master ORDER BY type, name")
            .ToListAsync();
        var history = await db.Database.SqlQueryRaw<string>(
                "SELECT \"MigrationId\" AS \"Value\" FROM \"__EFMigrationsHistory\" ORDER BY \"MigrationId\"")
            .ToListAsync();
        return string.Join("\n", schema.Concat(history));
    }
}
