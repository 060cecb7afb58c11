/*
 * Keeps the latest public status snapshot as JSON under one fixed Redis key for two minutes per
 * write. GetAsync yields the stored PublicStatusDto or null; null covers an empty or expired key,
 * JSON that cannot be read back, and any Redis error, so the page code sees only hit or miss.
 */
using System.Text.Json;
using RalleTo.Application.StatusPage;
using StackExchange.Redis;

namespace RennoRex.Caching;

/// <summary>
/// Redis-backed <see cref="IPublicStatusCache"/>. Values are the serialised <see cref="PublicStatusDto"/>.
/// Every failure is swallowed: a Redis outage must not break the public status page.
/// </summary>
public sealed class RedisPublicStatusCache : IPublicStatusCache
{
    private const string Key = "public-status:latest";

    /// <summary>
    /// Two minutes after a SetAsync the key expires by itself and GetAsync reports a miss, even
    /// without InvalidateAsync.
    /// </summary>
    private static readonly TimeSpan Ttl = TimeSpan.FromMinutes(2);

    private readonly IConnectionMultiplexer _redis;
    private readonly ILogger<RedisPublicStatusCache> _logger;

    public RedisPublicStatusCache(
        IConnectionMultiplexer redis,
        ILogger<RedisPublicStatusCache> logger)
    {
        _redis = redis;
        _logger = logger;
    }

    public async Task<PublicStatusDto?> GetAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var value = await _redis.GetDatabase().StringGetAsync(Key);
            return value.IsNullOrEmpty ? null : JsonSerializer.Deserialize<PublicStatusDto>((string)value!);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Reading the public status cache failed (fail-open).");
            return null;
        }
    }

    public async Task SetAsync(PublicStatusDto status, CancellationToken cancellationToken = default)
    {
        try
        {
            // Serialising happens inside the try, so a DTO that cannot be turned into JSON is
            // logged as a failed write too.
            await _redis.GetDatabase().StringSetAsync(Key, JsonSerializer.Serialize(status), Ttl);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Writing the public status cache failed (fail-open).");
        }
    }

    public async Task InvalidateAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            await _redis.GetDatabase().KeyDeleteAsync(Key);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Invalidating the public status cache failed (fail-open).");
        }
    }
}
