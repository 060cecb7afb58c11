using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace ZalraNex.Database;

/// <summary>
/// Creates the context for EF Core's design-time tools (dotnet ef), which take the database from
/// their --connection option; the connection string here is only a stand-in for that.
/// </summary>
public class AppDbContextFactory : IDesignTimeDbContextFactory<AppDbContext>
{
    public AppDbContext CreateDbContext(string[] args) =>
        new(new DbContextOptionsBuilder<AppDbContext>().UseNpgsql("Host=127.0.0.1;Database=renvovex").Options);
}
