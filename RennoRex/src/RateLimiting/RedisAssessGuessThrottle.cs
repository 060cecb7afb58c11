/*
 * Counts failed guesses per caller-supplied key in Redis, under an "assess-guess:" prefix.
 * IsBlockedAsync reads the count and blocks once it reaches the limit. RecordFailureAsync
 * increments the count and sets the window's expiry only when the key is new or has no TTL, so the
 * window runs from the first failure and later failures never extend it. Redis errors are logged
 * and swallowed: a failed read reports "not blocked", and a failed write loses that failure.
 */
using RalleTo.Application.Assess;
using StackExchange.Redis;

namespace RennoRex.RateLimiting;

/// <summary>
/// Per-key failure counter for guessed-code brute-force protection. Fails open on any Redis error to
/// match the rest of the limiter layer.
/// </summary>
public sealed class RedisAssessGuessThrottle : IAssessGuessThrottle
{
    private readonly IConnectionMultiplexer _redis;
    private readonly ILogger<RedisAssessGuessThrottle> _logger;

    public RedisAssessGuessThrottle(IConnectionMultiplexer redis, ILogger<RedisAssessGuessThrottle> logger)
    {
        _redis = redis;
        _logger = logger;
    }

    private static string Key(string key) => $"assess-guess:{key}";

    public async Task<bool> IsBlockedAsync(string key, int limit)
    {
        try
        {
            var db = _redis.GetDatabase();
            var count = (long?)await db.StringGetAsync(Key(key));
            // A missing key reads as null and never blocks. With a limit of 3, a count of 3 or
            // more blocks.
            return count is not null && count >= limit;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Guess throttle read failed; allowing the request.");
            return false;
        }
    }

    public async Task RecordFailureAsync(string key, TimeSpan window)
    {
        try
        {
            var db = _redis.GetDatabase();
            var count = await db.StringIncrementAsync(Key(key));
            if (count == 1 || await db.KeyTimeToLiveAsync(Key(key)) is null)
            {
                await db.KeyExpireAsync(Key(key), window);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Guess throttle write failed.");
        }
    }
}
