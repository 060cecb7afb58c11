using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using StackExchange.Redis;
using ZalraNex.Database;

namespace RennoRex.Tests;

/// <summary>
/// The real RennoRex <c>Program</c>, run as scripts/start-rennorex.sh runs it (the Production environment),
/// against the PostgreSQL and Redis that scripts/services.sh starts: on a database of its own made and
/// migrated for this run and dropped afterwards, and on a Redis database of its own. Everything the
/// program writes to the console is kept in <see cref="Log"/>.
/// </summary>
public class RennoRexApp : WebApplicationFactory<Program>, IAsyncLifetime
{
    private const string ServerConnection = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";
    private const string RedisServer = "127.0.0.1:6379";
    /// <summary>The key by which a host holds its Redis database while it runs.</summary>
    private const string RedisClaimKey = "rennorex-tests:claimed-by";
    /// <summary>Counts the Redis databases tried, from a random one, so that runs in other checkouts start elsewhere.</summary>
    private static int _redisDatabaseCounter = Random.Shared.Next(15);
    private readonly string _database = "renvovex_test_" + Guid.NewGuid().ToString("N")[..12];
    private readonly string _redisClaim = Guid.NewGuid().ToString("N");
    private readonly StringWriter _log = new();
    private ConnectionMultiplexer? _redis;
    private int _redisDatabase;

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
        var redisConnection = await ClaimRedisDatabaseAsync();

        await Starting.WaitAsync();
        try
        {
            // Read by Program before the host is built, so they are handed over through the environment.
            Environment.SetEnvironmentVariable("ConnectionStrings__DefaultConnection", connectionString);
            Environment.SetEnvironmentVariable("ConnectionStrings__Redis", redisConnection);
            Console.SetOut(new Tee(Console.Out, _log));
            _ = Services;
        }
        finally
        {
            Starting.Release();
        }
    }

    /// <summary>
    /// One of Redis's databases 1 to 15 for this host alone, emptied of what an earlier host left there: the
    /// program keeps its cached settings, plans and status, its rate limits and its sign-in counters under the
    /// same keys in every host. Test runs in other checkouts use the same Redis, so the database is held by a
    /// claim that is given back when the host is disposed (or lapses after an hour).
    /// </summary>
    private async Task<string> ClaimRedisDatabaseAsync()
    {
        _redis = await ConnectionMultiplexer.ConnectAsync(RedisServer);
        for (var tries = 0; ; tries++)
        {
            _redisDatabase = 1 + Interlocked.Increment(ref _redisDatabaseCounter) % 15;
            var database = _redis.GetDatabase(_redisDatabase);
            if (await database.LockTakeAsync(RedisClaimKey, _redisClaim, TimeSpan.FromHours(1)))
            {
                await foreach (var key in _redis.GetServer(RedisServer).KeysAsync(_redisDatabase))
                    if (key != RedisClaimKey)
                        await database.KeyDeleteAsync(key);
                return $"{RedisServer},defaultDatabase={_redisDatabase}";
            }
            if (tries == 150) throw new TimeoutException("Redis databases 1 to 15 are all held by other test hosts.");
            await Task.Delay(200);
        }
    }

    /// <summary>Runs the host as scripts/start-rennorex.sh does: in Production, where codes are texted to the phones they are for.</summary>
    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.UseEnvironment("Production");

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
        if (_redis is not null)
        {
            await _redis.GetDatabase(_redisDatabase).LockReleaseAsync(RedisClaimKey, _redisClaim);
            await _redis.DisposeAsync();
        }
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
