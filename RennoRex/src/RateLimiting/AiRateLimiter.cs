using Microsoft.Extensions.Logging;
using RalleTo.Application.AI;
using RalleTo.Application.Common;
using StackExchange.Redis;

namespace RennoRex.RateLimiting;

/// <summary>
/// Global throttle for AI completion calls, backed by Redis INCR.
/// Fixed one-minute window keyed <c>ai:completions:window</c>; limit read each call
/// from the <c>AiRequestsPerMinute</c> AppInformation row (default 20/min).
/// Fails OPEN on Redis errors (returns true + logs).
/// </summary>
public sealed class AiRateLimiter : IAiRateLimiter
{
    /// <summary>
    /// Used when the AiRequestsPerMinute row is missing or not an integer.
    /// </summary>
    private const int DefaultRequestsPerMinute = 20;
    private static readonly RedisKey Key = "ai:completions:window";
    private static readonly TimeSpan Window = TimeSpan.FromMinutes(1);

    private readonly IConnectionMultiplexer _redis;
    private readonly IAppInformationService _appInfo;
    private readonly ILogger<AiRateLimiter> _logger;

    public AiRateLimiter(
        IConnectionMultiplexer redis,
        IAppInformationService appInfo,
        ILogger<AiRateLimiter> logger)
    {
        _redis = redis;
        _appInfo = appInfo;
        _logger = logger;
    }

    /// <summary>
    /// Returns true when the call may proceed; the limit is shared by every caller and server
    /// because the counter lives in one Redis key.
    /// </summary>
    public async Task<bool> TryAcquireAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // The limit is read per call, so an Admin UI change takes effect without restart.
            var limit = await _appInfo.GetIntAsync("AiRequestsPerMinute", cancellationToken)
                        ?? DefaultRequestsPerMinute;

            var db = _redis.GetDatabase();
            var count = await db.StringIncrementAsync(Key);
            // The expiry is set only by the first increment, starting a fixed window. With limit
            // 20, calls 1 to 20 pass and call 21 is refused until the key expires. If the expire
            // call fails, a later call finds the key without expiry and sets it.
            if (count == 1 || await db.KeyTimeToLiveAsync(Key) == null)
            {
                await db.KeyExpireAsync(Key, Window);
            }

            return count <= limit;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "AI rate limit check failed; allowing the request through (fail-open).");
            // Any exception, including a settings read failure, lets the request through.
            return true;
        }
    }
}
