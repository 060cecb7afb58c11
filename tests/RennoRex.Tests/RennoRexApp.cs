using System.Net;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using StackExchange.Redis;
using ZalraNex.Database;

namespace RennoRex.Tests;

/// <summary>
/// The real RennoRex <c>Program</c>, run as scripts/start-rennorex.sh runs it (the Production environment),
/// against the PostgreSQL and Redis that scripts/services.sh starts: on a database of its own made and
/// migrated for this run and dropped afterwards, and on Redis database 1, emptied as it starts. Everything the
/// program writes to the console is kept in <see cref="Log"/>.
/// </summary>
public class RennoRexApp : WebApplicationFactory<Program>, IAsyncLifetime
{
    private const string ServerConnection = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";
    /// <summary>
    /// Redis database 1 (or REDIS_TEST_DATABASE, so that two checkouts can run their tests side by side), emptied
    /// when a host starts: the program keeps its cached settings, plans and status, its rate limits and its
    /// sign-in counters under the same keys in every host, and the test classes (each with a host of its own)
    /// run one at a time.
    /// </summary>
    private static readonly int RedisDatabase = int.Parse(Environment.GetEnvironmentVariable("REDIS_TEST_DATABASE") ?? "1");
    private static readonly string RedisConnection = $"127.0.0.1:6379,defaultDatabase={RedisDatabase}";
    private readonly string _database = "renvovex_test_" + Guid.NewGuid().ToString("N")[..12];
    private readonly StringWriter _log = new();
    private readonly TextWriter _console = Console.Out;

    public string Log
    {
        get { lock (_log) return _log.ToString(); }
    }

    public virtual async Task InitializeAsync()
    {
        var connectionString = $"{ServerConnection};Database={_database}";
        await using (var db = new AppDbContext(new DbContextOptionsBuilder<AppDbContext>().UseNpgsql(connectionString).Options))
            await db.Database.MigrateAsync();
        await using (var redis = await ConnectionMultiplexer.ConnectAsync(RedisConnection + ",allowAdmin=true"))
            await redis.GetServers()[0].FlushDatabaseAsync(RedisDatabase);

        // Read by Program before the host is built, so they are handed over through the environment.
        Environment.SetEnvironmentVariable("ConnectionStrings__DefaultConnection", connectionString);
        Environment.SetEnvironmentVariable("ConnectionStrings__Redis", RedisConnection);
        Console.SetOut(new Tee(_console, _log));
        _ = Services;
    }

    /// <summary>Runs the host as scripts/start-rennorex.sh does: in Production, where codes are texted to the phones they are for.</summary>
    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.UseEnvironment("Production")
        .ConfigureServices(services => services.AddTransient<IStartupFilter, LoopbackPeer>());

    /// <summary>
    /// Every client calls from an address of its own (Cloudflare's CF-Connecting-IP, which RennoRex takes as the
    /// caller's address), as separate browsers and phones do, so that the per-address sign-in limits count each
    /// client's sign-ins only.
    /// </summary>
    protected override void ConfigureClient(HttpClient client)
    {
        base.ConfigureClient(client);
        client.DefaultRequestHeaders.Add("CF-Connecting-IP", $"10.{Random.Shared.Next(256)}.{Random.Shared.Next(256)}.{Random.Shared.Next(1, 255)}");
    }

    public HttpClient CreateHttpsClient() =>
        CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri("https://localhost") });

    async Task IAsyncLifetime.DisposeAsync()
    {
        await DisposeAsync();
        Console.SetOut(_console);
        NpgsqlConnection.ClearAllPools();
        await using var connection = new NpgsqlConnection($"{ServerConnection};Database=postgres");
        await connection.OpenAsync();
        await using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{_database}\" WITH (FORCE)", connection);
        await drop.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// The test server gives its requests no peer address; they come in as from loopback, as scripts/start-rennorex.sh's
    /// callers (or a reverse proxy beside it) do, so that RennoRex believes their CF-Connecting-IP.
    /// </summary>
    private sealed class LoopbackPeer : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use((context, nextMiddleware) =>
            {
                context.Connection.RemoteIpAddress ??= IPAddress.Loopback;
                return nextMiddleware(context);
            });
            next(app);
        };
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
