/*
 * Holds a single shared copy of the public Assess pricing in one fixed Redis key, as JSON, for ten
 * minutes per write. Get, Set and Invalidate all touch only that key, so every caller sees the
 * same entry, and a miss, whether from an empty key, an expired entry or a Redis error, comes back
 * as null.
 */
using System.Text.Json;
using RalleTo.Application.Assess;
using StackExchange.Redis;

namespace RennoRex.Caching;

/// Redis-backed <see cref="IPublicAssessPricingCache"/>. Fails open on any Redis error.
public sealed class RedisPublicAssessPricingCache : IPublicAssessPricingCache
{
    /// <summary>
    /// One key for the whole platform: the value is not split by school or caller.
    /// </summary>
    private const string Key = "public-assess-pricing";
    private static readonly TimeSpan Ttl = TimeSpan.FromMinutes(10);

    private readonly IConnectionMultiplexer _redis;
    private readonly ILogger<RedisPublicAssessPricingCache> _logger;

    public RedisPublicAssessPricingCache(IConnectionMultiplexer redis, ILogger<RedisPublicAssessPricingCache> logger)
    {
        _redis = redis;
        _logger = logger;
    }

    public async Task<PublicAssessPricingDto?> GetAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var value = await _redis.GetDatabase().StringGetAsync(Key);
            return value.IsNullOrEmpty ? null : JsonSerializer.Deserialize<PublicAssessPricingDto>((string)value!);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Reading the public Assess pricing cache failed (fail-open).");
            return null;
        }
    }

    public async Task SetAsync(PublicAssessPricingDto pricing, CancellationToken cancellationToken = default)
    {
        try
        {
            // Each write replaces the previous pricing and restarts the ten-minute expiry.
            await _redis.GetDatabase().StringSetAsync(Key, JsonSerializer.Serialize(pricing), Ttl);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Writing the public Assess pricing cache failed (fail-open).");
        }
    }

    public async Task InvalidateAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Deleting an absent key is not an error, so invalidating twice is harmless.
            await _redis.GetDatabase().KeyDeleteAsync(Key);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Invalidating the public Assess pricing cache failed (fail-open).");
        }
    }
}
