using RalleTo.Application.Common;
using StackExchange.Redis;

namespace RennoRex.RateLimiting;

/// <summary>
/// Redis-backed `IOtpResendThrottleService`. Each key gets an `otp-resend:` entry holding a sentinel
/// `"1"` value and a TTL equal to `window`; `When = NotExists` makes the set atomic so concurrent
/// first-callers can't both win.
/// </summary>
public sealed class RedisOtpResendThrottleService : IOtpResendThrottleService
{
    private readonly IConnectionMultiplexer _redis;
    private readonly ILogger<RedisOtpResendThrottleService> _logger;

    public RedisOtpResendThrottleService(IConnectionMultiplexer redis, ILogger<RedisOtpResendThrottleService> logger)
    {
        _redis = redis;
        _logger = logger;
    }

    private static RedisKey Key(string key) => $"otp-resend:{key}";

    public async Task<int?> CheckAndMarkAsync(string key, TimeSpan window, CancellationToken cancellationToken = default)
    {
        try
        {
            var db = _redis.GetDatabase();
            var redisKey = Key(key);

            // `"1"` is just a sentinel — this limiter only cares whether the key exists, not its value.
            var wasCreated = await db.StringSetAsync(redisKey, "1", window, When.NotExists);
            if (wasCreated)
            {
                // Null means the resend may go ahead; an int is the number of seconds to wait.
                return null;
            }

            // The fallback to the full window covers a key that has no TTL or has expired between
            // the two calls.
            var ttl = await db.KeyTimeToLiveAsync(redisKey);

            // Round up so a fractional-second tail can't produce a "retry in 0 seconds" response.
            return Math.Max(1, (int)Math.Ceiling((ttl ?? window).TotalSeconds));
        }
        catch (Exception ex)
        {
            // Fail open: a Redis outage must not stop someone signing up/logging in — it just loses the
            // per-key resend throttle until Redis is back.
            _logger.LogWarning(ex, "OTP resend throttle check failed for {Key}; allowing the request (fail-open).", key);
            return null;
        }
    }
}
