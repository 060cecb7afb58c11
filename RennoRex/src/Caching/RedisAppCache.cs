/*
 * Keeps arbitrary values in Redis under caller-chosen keys, as JSON text in and deserialised to T
 * out, with the caller giving each write its expiry. Each method takes a database handle from the
 * shared multiplexer per call and keeps no state of its own.
 */
using System.Text.Json;
using RalleTo.Application.Common;
using StackExchange.Redis;

namespace RennoRex.Caching;

/// <summary>
/// Redis implementation of <see cref="IAppCache"/>. Values are JSON. Every operation fails open: a
/// Redis error is logged and treated as a miss (or a no-op write), never surfaced as an exception.
/// </summary>
public sealed class RedisAppCache : IAppCache
{
    private readonly IConnectionMultiplexer _redis;
    private readonly ILogger<RedisAppCache> _logger;

    public RedisAppCache(IConnectionMultiplexer redis, ILogger<RedisAppCache> logger)
    {
        _redis = redis;
        _logger = logger;
    }

    public async Task<T?> GetAsync<T>(string key, CancellationToken cancellationToken = default)
    {
        try
        {
            var value = await _redis.GetDatabase().StringGetAsync(key);
            // A missing key or an empty string returns default; for a value type T such as int
            // that is 0, so a miss and a stored 0 look alike. JSON that does not fit T throws and
            // lands in the catch.
            return value.IsNullOrEmpty ? default : JsonSerializer.Deserialize<T>((string)value!);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Reading cache key {Key} failed (fail-open).", key);
            return default;
        }
    }

    public async Task SetAsync<T>(string key, T value, TimeSpan ttl, CancellationToken cancellationToken = default)
    {
        try
        {
            var json = JsonSerializer.Serialize(value);
            // Overwrites any earlier value under key and restarts its expiry at ttl.
            await _redis.GetDatabase().StringSetAsync(key, json, ttl);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Writing cache key {Key} failed (fail-open).", key);
        }
    }

    public async Task RemoveAsync(string key, CancellationToken cancellationToken = default)
    {
        try
        {
            await _redis.GetDatabase().KeyDeleteAsync(key);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Removing cache key {Key} failed (fail-open).", key);
        }
    }
}
