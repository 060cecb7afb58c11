/*
 * Caches the list of active public plans as one JSON array under a single Redis key, kept for
 * seven days per write. Reads rebuild a List<PlanDto>, which satisfies the IReadOnlyList return
 * type; an absent key, unreadable JSON or a Redis error all give null, so callers meet them alike
 * as a miss.
 */
using System.Text.Json;
using RalleTo.Application.Plans;
using StackExchange.Redis;

namespace RennoRex.Caching;

/// <summary>
/// Redis-backed <see cref="IPublicPlansCache"/>. Every failure is swallowed and treated as a miss
/// (or a no-op write), never an error.
/// </summary>
public sealed class RedisPublicPlansCache : IPublicPlansCache
{
    private const string Key = "public-plans:active";
    /// <summary>
    /// With a seven-day life, a change to the plans reaches readers only once InvalidateAsync
    /// removes the key, the next SetAsync overwrites it, or the week runs out.
    /// </summary>
    private static readonly TimeSpan Ttl = TimeSpan.FromDays(7);

    private readonly IConnectionMultiplexer _redis;
    private readonly ILogger<RedisPublicPlansCache> _logger;

    public RedisPublicPlansCache(IConnectionMultiplexer redis, ILogger<RedisPublicPlansCache> logger)
    {
        _redis = redis;
        _logger = logger;
    }

    public async Task<IReadOnlyList<PlanDto>?> GetAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var value = await _redis.GetDatabase().StringGetAsync(Key);
            return value.IsNullOrEmpty ? null : JsonSerializer.Deserialize<List<PlanDto>>((string)value!);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Reading the public plans cache failed (fail-open).");
            return null;
        }
    }

    public async Task SetAsync(IReadOnlyList<PlanDto> plans, CancellationToken cancellationToken = default)
    {
        try
        {
            await _redis.GetDatabase().StringSetAsync(Key, JsonSerializer.Serialize(plans), Ttl);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Writing the public plans cache failed (fail-open).");
        }
    }

    public async Task InvalidateAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Removing the key makes the next GetAsync return null.
            await _redis.GetDatabase().KeyDeleteAsync(Key);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Invalidating the public plans cache failed (fail-open).");
        }
    }
}
