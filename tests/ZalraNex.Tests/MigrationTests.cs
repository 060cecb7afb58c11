/*
 * Checks the EF Core migrations against the model. One test migrates one database and builds
 * another straight from the model with EnsureCreated, then requires their sorted catalog dumps to
 * be equal. The other test migrates back to the first migration and up again, and requires the
 * schema it started with.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.Extensions.DependencyInjection;
using ZalraNex.Database;

namespace ZalraNex.Tests;

public class MigrationTests
{
    [Fact]
    public async Task Migrations_create_the_schema_the_model_creates()
    {
        await using var migrated = new TestDatabase();
        await using var created = new TestDatabase();

        await using (var scope = migrated.CreateScope())
            await scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.MigrateAsync();
        // HasPendingModelChanges compares the model with the migrations' snapshot, so a model edit
        // without a migration fails here.
        await using (var db = migrated.CreateDesignTimeContext())
            Assert.False(db.Database.HasPendingModelChanges(), "The model has changes that no migration holds.");

        await using (var scope = created.CreateScope())
            Assert.True(await scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.EnsureCreatedAsync());

        var expected = await created.ReadSchemaAsync();
        var actual = await migrated.ReadSchemaAsync();
        Assert.Equal(expected, actual);
    }

    [Fact]
    public async Task Migrations_go_down_to_the_first_and_up_again()
    {
        await using var database = new TestDatabase();
        await using var scope = database.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        var migrator = db.GetService<IMigrator>();

        await migrator.MigrateAsync();
        var schema = await database.ReadSchemaAsync();

        // A named target rolls back every later migration through its Down steps, leaving only the
        // first one applied.
        await migrator.MigrateAsync("FirstMigration");
        Assert.Equal(["20260809155744_FirstMigration"], await db.Database.GetAppliedMigrationsAsync());

        await migrator.MigrateAsync();
        Assert.Empty(await db.Database.GetPendingMigrationsAsync());
        // Equal dumps show that running Down and then Up restores the schema as ReadSchemaAsync
        // sees it.
        Assert.Equal(schema, await database.ReadSchemaAsync());
    }
}
