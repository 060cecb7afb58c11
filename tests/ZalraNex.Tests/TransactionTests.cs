/*
 * Checks that work run through the context's transaction helpers keeps the writes of a unit that
 * completes and drops the writes of a unit that throws. The first unit saves one row; the locked
 * unit saves a second row and then throws, and only the first row is left.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RalleTo.Domain.Entities;
using ZalraNex.Database;

namespace ZalraNex.Tests;

public class TransactionTests
{
    [Fact]
    public async Task A_failed_unit_of_work_keeps_none_of_its_writes()
    {
        await using var database = new TestDatabase();
        await using var scope = database.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // Migrations are applied first so the AppInformation table exists before either unit
        // writes to it.
        await db.Database.MigrateAsync();

        await db.ExecuteInTransactionAsync(async ct =>
        {
            db.AppInformation.Add(new AppInformation { Key = "Kept", Value = "1" });
            await db.SaveChangesAsync(ct);
        });
        await Assert.ThrowsAsync<InvalidOperationException>(() => db.ExecuteLockedAsync("app-information", async ct =>
        {
            db.AppInformation.Add(new AppInformation { Key = "Dropped", Value = "1" });
            await db.SaveChangesAsync(ct);
            // The throw comes after SaveChangesAsync has already sent the row, so only rolling
            // back the surrounding unit can remove it.
            throw new InvalidOperationException("fails after saving");
        }));

        Assert.Equal(["Kept"], await db.AppInformation.AsNoTracking().Select(a => a.Key!).ToListAsync());
    }
}
