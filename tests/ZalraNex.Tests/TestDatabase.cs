/*
 * Gives each test a database name of its own and points the program's infrastructure registrations
 * at it through an in-memory connection string. The database itself is first made by whichever
 * call migrates it or runs EnsureCreated. Schema dumps from ReadSchemaAsync let two databases be
 * compared row by row. DisposeAsync tears down in a fixed order: the service provider, then the
 * pooled connections, then the database, dropped over a connection to the server alone.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using ZalraNex.Database;

namespace ZalraNex.Tests;

/// <summary>
/// An empty database of its own on the test PostgreSQL server, dropped on dispose. The server is
/// taken from ZALRANEX_TEST_PG (a connection string without a database), else the one
/// scripts/services.sh starts.
/// </summary>
public sealed class TestDatabase : IAsyncDisposable
{
    private static readonly string Server =
        Environment.GetEnvironmentVariable("ZALRANEX_TEST_PG") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";

    /// <summary>
    /// The 14-character prefix plus 12 hex characters gives a 26-character name, well within
    /// PostgreSQL's 63-byte identifier limit.
    /// </summary>
    private readonly string _name = "zalranex_test_" + Guid.NewGuid().ToString("N")[..12];
    private readonly ServiceProvider _services;

    public TestDatabase()
    {
        // The builder keeps the server's host, port and credentials and replaces only the
        // database.
        ConnectionString = new NpgsqlConnectionStringBuilder(Server) { Database = _name }.ConnectionString;
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ConnectionStrings:DefaultConnection"] = ConnectionString })
            .Build();
        _services = new ServiceCollection().AddLogging().AddInfrastructure(configuration).BuildServiceProvider();
    }

    public string ConnectionString { get; }

    /// <summary>A scope with the context as the program registers it (compiled model, pooled).</summary>
    public AsyncServiceScope CreateScope() => _services.CreateAsyncScope();

    /// <summary>A context built from the model configuration itself, as EF's tools see it.</summary>
    public AppDbContext CreateDesignTimeContext() =>
        new(new DbContextOptionsBuilder<AppDbContext>().UseNpgsql(ConnectionString).Options);

    /// <summary>Tables, columns (type, nullability, default), constraints, indexes and extensions, sorted.</summary>
    public async Task<List<string>> ReadSchemaAsync()
    {
        // Each row is one schema fact as text. The history table is left out because only a
        // migrated database has it, and plpgsql because PostgreSQL installs it by itself. attnum >
        // 0 skips system columns, and attisdropped skips dropped columns, which stay in the
        // catalog and would otherwise differ after a down and up run.
        const string sql = """
            SELECT 'table ' || c.relname
            FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
            WHERE n.nspname = 'public' AND c.relkind = 'r' AND c.relname <> '__EFMigrationsHistory'
            UNION ALL
            SELECT 'column ' || c.relname || '.' || a.attname || ' ' || format_type(a.atttypid, a.atttypmod)
                || CASE WHEN a.attnotnull THEN ' not null' ELSE ' null' END
                || coalesce(' default ' || pg_get_expr(d.adbin, d.adrelid), '')
            FROM pg_attribute a
            JOIN pg_class c ON c.oid = a.attrelid JOIN pg_namespace n ON n.oid = c.relnamespace
            LEFT JOIN pg_attrdef d ON d.adrelid = a.attrelid AND d.adnum = a.attnum
            WHERE n.nspname = 'public' AND c.relkind = 'r' AND a.attnum > 0 AND NOT a.attisdropped
              AND c.relname <> '__EFMigrationsHistory'
            UNION ALL
            SELECT 'constraint ' || c.relname || ' ' || k.conname || ' ' || pg_get_constraintdef(k.oid)
            FROM pg_constraint k JOIN pg_class c ON c.oid = k.conrelid JOIN pg_namespace n ON n.oid = c.relnamespace
            WHERE n.nspname = 'public' AND c.relname <> '__EFMigrationsHistory'
            UNION ALL
            SELECT 'index ' || indexdef FROM pg_indexes
            WHERE schemaname = 'public' AND tablename <> '__EFMigrationsHistory'
            UNION ALL
            SELECT 'extension ' || extname FROM pg_extension WHERE extname <> 'plpgsql'
            """;
        var rows = new List<string>();
        await using var connection = new NpgsqlConnection(ConnectionString);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync()) rows.Add(reader.GetString(0));
        // Ordinal sorting removes the catalog's row order, so Assert.Equal compares the facts and
        // not the order they came in.
        rows.Sort(StringComparer.Ordinal);
        return rows;
    }

    public async ValueTask DisposeAsync()
    {
        await _services.DisposeAsync();
        // Idle pooled connections still hold the database open; WITH (FORCE) ends any sessions
        // that remain, since DROP DATABASE fails while anyone is connected.
        NpgsqlConnection.ClearAllPools();
        // The database-less server string is used because a database can't be dropped from a
        // connection to itself.
        await using var connection = new NpgsqlConnection(Server);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{_name}\" WITH (FORCE)", connection);
        await command.ExecuteNonQueryAsync();
    }
}
