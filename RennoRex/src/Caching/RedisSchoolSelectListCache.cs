/*
 * Caches per-school select lists in Redis, one JSON entry for each pair of list kind and school,
 * kept six hours per write. Get, Set and Invalidate all build their key through the same Key
 * helper, so an entry written for a kind and school is the one later read or removed; T is limited
 * to reference types, letting a miss come back as null.
 */
using System.Text.Json;
using StackExchange.Redis;

namespace RennoRex.Caching;

/// <summary>
/// Redis-backed <see cref="ISchoolSelectListCache"/>, keyed <c>select:{kind}:{schoolId}</c> (e.g. <c>select:courses:{id}</c>).
/// Failures are swallowed, like every other app cache.
/// </summary>
public sealed class RedisSchoolSelectListCache : ISchoolSelectListCache
{
    private static readonly TimeSpan Ttl = TimeSpan.FromHours(6);

    private readonly IConnectionMultiplexer _redis;
    private readonly ILogger<RedisSchoolSelectListCache> _logger;

    public RedisSchoolSelectListCache(IConnectionMultiplexer redis, ILogger<RedisSchoolSelectListCache> logger)
    {
        _redis = redis;
        _logger = logger;
    }

    public async Task<T?> GetAsync<T>(string kind, Guid schoolId, CancellationToken cancellationToken = default)
        where T : class
    {
        try
        {
            var value = await _redis.GetDatabase().StringGetAsync(Key(kind, schoolId));
            // Reading back needs the same T the value was written with, since the key holds only
            // JSON with no type recorded.
            return value.IsNullOrEmpty ? null : JsonSerializer.Deserialize<T>((string)value!);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Reading the {Kind} select cache failed for school {SchoolId} (fail-open).", kind, schoolId);
            return null;
        }
    }

    public async Task SetAsync<T>(string kind, Guid schoolId, T value, CancellationToken cancellationToken = default)
        where T : class
    {
        try
        {
            await _redis.GetDatabase().StringSetAsync(Key(kind, schoolId), JsonSerializer.Serialize(value), Ttl);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Writing the {Kind} select cache failed for school {SchoolId} (fail-open).", kind, schoolId);
        }
    }

    public async Task InvalidateAsync(string kind, Guid schoolId, CancellationToken cancellationToken = default)
    {
        try
        {
            await _redis.GetDatabase().KeyDeleteAsync(Key(kind, schoolId));
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Invalidating the {Kind} select cache failed for school {SchoolId} (fail-open).", kind, schoolId);
        }
    }

    /// <summary>
    /// The Guid uses its default hyphenated form, so kind courses gives select:courses: followed by
    /// that text; kind goes in verbatim, and Redis keys are case-sensitive, so Courses and courses
    /// are separate entries.
    /// </summary>
    private static string Key(string kind, Guid schoolId) => $"select:{kind}:{schoolId}";
}
