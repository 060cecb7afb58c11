using RalleTo.Application.Common;
using StackExchange.Redis;

namespace RennoRex.RateLimiting;

/// <summary>
/// `ILoginLockoutService`, but against Redis. Every failure is logged-and-swallowed: a Redis outage
/// downgrades to "lockout feature gone" rather than "nobody can log in".
/// </summary>
public sealed class RedisLoginLockoutService : ILoginLockoutService
{
    private readonly IConnectionMultiplexer _redis;
    private readonly ILogger<RedisLoginLockoutService> _logger;

    /// <summary>
    /// Five failures in one window lock the account; the fifth failure itself returns IsLocked true
    /// with AttemptsLeft 0.
    /// </summary>
    private const int MaxFailures = 5;

    private static readonly TimeSpan LockWindow = TimeSpan.FromMinutes(15);

    public RedisLoginLockoutService(IConnectionMultiplexer redis, ILogger<RedisLoginLockoutService> logger)
    {
        _redis = redis;
        _logger = logger;
    }

    /// <summary>
    /// Scope keeps separate counters for the same user, so a lock in one scope does not block
    /// another.
    /// </summary>
    private static RedisKey Key(string scope, Guid userId) => $"lockout:{scope}:{userId}";

    public async Task<LockoutStatus> CheckAsync(string scope, Guid userId)
    {
        try
        {
            var db = _redis.GetDatabase();
            var current = await db.StringGetWithExpiryAsync(Key(scope, userId));
            // A missing key means no failures in the current window; a count of 4 still passes, a
            // count of 5 or more is locked.
            if (!current.Value.HasValue || (long)current.Value < MaxFailures)
            {
                return new LockoutStatus(IsLocked: false, MinutesRemaining: 0);
            }

            // The counter's own remaining TTL — `RegisterFailureAsync` set it when it hit the threshold,
            // so it is how long until the window lifts. The fallback covers the theoretically-impossible
            // "has a value but no expiry" case rather than reporting a 0-minute "locked" response.
            var minutes = current.Expiry.HasValue
                ? Math.Max(1, (int)Math.Ceiling(current.Expiry.Value.TotalMinutes))
                : (int)LockWindow.TotalMinutes;
            return new LockoutStatus(IsLocked: true, MinutesRemaining: minutes);
        }
        catch (Exception ex)
        {
            // Fail open: a Redis outage must not stop someone logging in — it just loses the lockout
            // feature until Redis is back.
            _logger.LogWarning(ex, "Lockout check failed; treating account as not locked (fail-open).");
            return new LockoutStatus(IsLocked: false, MinutesRemaining: 0);
        }
    }

    public async Task<LoginFailureResult?> RegisterFailureAsync(string scope, Guid userId)
    {
        try
        {
            var key = Key(scope, userId);
            var db = _redis.GetDatabase();

            // The first failure opens the window; every failure from the threshold on refreshes it, so
            // the lock lasts `LockWindow` past the latest failed attempt.
            var count = await db.StringIncrementAsync(key);
            // Between the first failure and the threshold the TTL is left alone, so failures 2 to
            // 4 do not extend the window opened by the first.
            if (count == 1 || count >= MaxFailures)
            {
                await db.KeyExpireAsync(key, LockWindow);
            }

            return count >= MaxFailures
                ? new LoginFailureResult(IsLocked: true, AttemptsLeft: 0, LockMinutes: (int)LockWindow.TotalMinutes)
                : new LoginFailureResult(IsLocked: false, AttemptsLeft: (int)(MaxFailures - count), LockMinutes: 0);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Recording a failed login attempt failed (fail-open).");
            // Null tells the caller no count was recorded, so it cannot report attempts left or a
            // lock.
            return null;
        }
    }

    /// <summary>
    /// Deleting the key resets both the failure count and any active lock in this scope.
    /// </summary>
    public async Task ClearAsync(string scope, Guid userId)
    {
        try
        {
            await _redis.GetDatabase().KeyDeleteAsync(Key(scope, userId));
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Clearing the lockout counter failed.");
        }
    }
}
