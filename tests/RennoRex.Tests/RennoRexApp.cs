using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using ZalraNex.Database;

namespace RennoRex.Tests;

/// <summary>
/// The real RennoRex <c>Program</c> against the PostgreSQL and Redis that scripts/services.sh starts,
/// on a database of its own made and migrated for this run and dropped afterwards. Everything the
/// program writes to the console is kept in <see cref="Log"/>.
/// </summary>
public class RennoRexApp : WebApplicationFactory<Program>, IAsyncLifetime
{
    private const string ServerConnection = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";
    private readonly string _database = "renvovex_test_" + Guid.NewGuid().ToString("N")[..12];
    private readonly StringWriter _log = new();

    public string Log
    {
        get { lock (_log) return _log.ToString(); }
    }

    // Fixtures of test classes start side by side; the environment is shared, so one host starts at a time.
    private static readonly SemaphoreSlim Starting = new(1, 1);

    public virtual async Task InitializeAsync()
    {
        var connectionString = $"{ServerConnection};Database={_database}";
        await using (var db = new AppDbContext(new DbContextOptionsBuilder<AppDbContext>().UseNpgsql(connectionString).Options))
            await db.Database.MigrateAsync();

        await Starting.WaitAsync();
        try
        {
            // Read by Program before the host is built, so it is handed over through the environment.
            Environment.SetEnvironmentVariable("ConnectionStrings__DefaultConnection", connectionString);
            Console.SetOut(new Tee(Console.Out, _log));
            _ = Services;
        }
        finally
        {
            Starting.Release();
        }
    }

    public HttpClient CreateHttpsClient() =>
        CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri("https://localhost") });

    async Task IAsyncLifetime.DisposeAsync()
    {
        await DisposeAsync();
        NpgsqlConnection.ClearAllPools();
        await using var connection = new NpgsqlConnection($"{ServerConnection};Database=postgres");
        await connection.OpenAsync();
        await using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{_database}\" WITH (FORCE)", connection);
        await drop.ExecuteNonQueryAsync();
    }

    private sealed class Tee(TextWriter console, StringWriter log) : TextWriter
    {
        public override Encoding Encoding => console.Encoding;

        public override void Write(char value)
        {
            console.Write(value);
            lock (log) log.Write(value);
        }

        public override void Write(string? value)
        {
            console.Write(value);
            lock (log) log.Write(value);
        }
    }
}
