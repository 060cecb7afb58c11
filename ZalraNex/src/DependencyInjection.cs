/*
 * Registers the infrastructure services: a pooled EF Core context on PostgreSQL with retries and a
 * slow-query interceptor, that same context exposed as IApplicationDbContext, storage settings
 * bound from configuration, and a singleton file storage service. The connection string is
 * rewritten with the pool size before the context options capture it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Npgsql;
using RalleTo.Application.Common;
using ZalraNex.Database;
using ZalraNex.FileStorage;
using ZalraNex.Storage;

namespace ZalraNex;

public static class DependencyInjection
{
    public static IServiceCollection AddInfrastructure(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // A missing "DefaultConnection" stops startup here instead of at the first query.
        var connectionString = configuration.GetConnectionString("DefaultConnection")
            ?? throw new InvalidOperationException("Connection string 'DefaultConnection' was not found.");

        // Pool size is configured on the connection string (MaxPoolSize).
        var npgsqlBuilder = new NpgsqlConnectionStringBuilder(connectionString)
        {
            MaxPoolSize = configuration.GetValue<int>("Database:MaxPoolSize", 100),
        };
        // Reassigning means the context receives the MaxPoolSize from "Database:MaxPoolSize"
        // (default 100), which replaces any value already in the string.
        connectionString = npgsqlBuilder.ConnectionString;

        // Any value of this variable, even an empty one, turns the compiled model off. The model
        // is kept only when the variable is unset.
        var useCompiledModel = Environment.GetEnvironmentVariable("RENVOVEX_SKIP_COMPILED_MODEL") == null;
        // With no setting, any query slower than 500 ms is handed to the interceptor as slow.
        var slowQueryThreshold = TimeSpan.FromMilliseconds(configuration.GetValue<int>("Database:SlowQueryThresholdMs", 500));

        services.AddDbContextPool<AppDbContext>((sp, options) =>
        {
            if (useCompiledModel)
            {
                options.UseModel(Database.CompiledModels.AppDbContextModel.Instance);
            }
            options.UseNpgsql(connectionString, npgsql =>
                npgsql.EnableRetryOnFailure(maxRetryCount: 3, maxRetryDelay: TimeSpan.FromSeconds(5), errorCodesToAdd: null));
            options.AddInterceptors(new SlowQueryInterceptor(
                sp.GetRequiredService<ILogger<SlowQueryInterceptor>>(), slowQueryThreshold));
        });
        // Resolves to the scoped AppDbContext, so both registrations give the same instance within
        // one scope.
        services.AddScoped<IApplicationDbContext>(sp => sp.GetRequiredService<AppDbContext>());

        services.Configure<CloudStorageSettings>(configuration.GetSection("CloudStorageSettings"));
        services.Configure<LocalFileStorageSettings>(configuration.GetSection("LocalFileStorage"));
        services.AddSingleton<IFileStorageService, R2FileStorageService>();

        return services;
    }
}
