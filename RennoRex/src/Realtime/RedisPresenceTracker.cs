using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using StackExchange.Redis;

namespace RennoRex.Realtime;

/// <summary>
/// Tracks which users are "active" using a Redis sorted set scored by "last seen" epoch seconds.
/// Counting is one ZREMRANGEBYSCORE + one ZCARD, all running inside Redis itself.
///
/// The history list ("presence:history") is capped at 24 entries.
///
/// All operations fail open and never throw: counting degrades to 0, recording is dropped.
/// </summary>
public sealed class RedisPresenceTracker : IPresenceTracker
{
    /// <summary>
    /// A user counts as active for 6 minutes after their last touch; clients must touch more often
    /// than this to stay counted.
    /// </summary>
    private static readonly TimeSpan PresenceWindow = TimeSpan.FromMinutes(6);
    private const int MaxHistorySamples = 24;
    private const string ActiveSetKey = "presence:active";
    private const string HistoryListKey = "presence:history";

    private readonly IConnectionMultiplexer _redis;
    private readonly ILogger<RedisPresenceTracker> _logger;

    public RedisPresenceTracker(IConnectionMultiplexer redis, ILogger<RedisPresenceTracker> logger)
    {
        _redis = redis;
        _logger = logger;
    }

    /// <summary>
    /// Scheme and user id are joined with ':' so the same id under two schemes stays two separate
    /// members.
    /// </summary>
    private static RedisValue Member(string scheme, string userId) => $"{scheme}:{userId}"; // scheme+userId is a 1:1 user key

    public async Task TouchAsync(string scheme, string userId, CancellationToken cancellationToken = default)
    {
        try
        {
            var db = _redis.GetDatabase();
            var nowSeconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // ZADD overwrites the score of an existing member, so repeated touches keep one entry
            // per user with the latest time.
            await db.SortedSetAddAsync(ActiveSetKey, Member(scheme, userId), nowSeconds);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Recording presence for {Scheme}:{UserId} failed (fail-open).", scheme, userId);
        }
    }

    public async Task RemoveAsync(string scheme, string userId, CancellationToken cancellationToken = default)
    {
        try
        {
            var db = _redis.GetDatabase();
            // Removing a member that is not present is a no-op, so repeated logouts are harmless.
            await db.SortedSetRemoveAsync(ActiveSetKey, Member(scheme, userId));
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Clearing presence for {Scheme}:{UserId} failed (fail-open).", scheme, userId);
        }
    }

    public async Task<int> CountAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var db = _redis.GetDatabase();

            // Evict entries that haven't been touched inside the presence window before counting, so the count
            // reflects currently-live sessions rather than everything that ever poked the endpoint.
            var cutoffSeconds = DateTimeOffset.UtcNow.Subtract(PresenceWindow).ToUnixTimeSeconds();
            // Eviction mutates the shared set, so counting is also what prunes stale users; a
            // touch exactly at the cutoff second is removed too.
            await db.SortedSetRemoveRangeByScoreAsync(ActiveSetKey, double.NegativeInfinity, cutoffSeconds);

            // On any Redis error the count is 0, which callers cannot tell apart from an empty
            // set.
            return (int)await db.SortedSetLengthAsync(ActiveSetKey);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Counting active users failed (fail-open).");
            return 0;
        }
    }

    public async Task<IReadOnlyList<PresenceSample>> GetHistoryAsync(
        CancellationToken cancellationToken = default)
    {
        try
        {
            var db = _redis.GetDatabase();
            // Only the newest 24 entries are read even if trimming ever fell behind.
            var entries = await db.ListRangeAsync(HistoryListKey, 0, MaxHistorySamples - 1); // newest-first (LPUSH order)

            var samples = new List<PresenceSample>(entries.Length);
            foreach (var entry in entries)
            {
                // Entries are "epochSeconds:count"; malformed entries are skipped rather than
                // failing the whole read. For example "1700000000:42" becomes a sample of 42 at
                // that instant.
                var parts = ((string?)entry)?.Split(':', 2);
                if (parts?.Length != 2) continue;
                if (!long.TryParse(parts[0], out var epochSeconds)) continue;
                if (!int.TryParse(parts[1], out var count)) continue;

                samples.Add(new PresenceSample(
                    DateTimeOffset.FromUnixTimeSeconds(epochSeconds),
                    count));
            }

            // LPUSH builds the list newest-first; return oldest→newest.
            samples.Reverse();
            return samples;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Reading active-users history failed (fail-open).");
            return Array.Empty<PresenceSample>();
        }
    }

    public async Task RecordSampleAsync(int count, CancellationToken cancellationToken = default)
    {
        try
        {
            var db = _redis.GetDatabase();
            // Sample time is taken from this server's clock, not from Redis.
            var entry = $"{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}:{count}";

            // Push and trim are two separate calls, so a failure between them can leave the list
            // longer than 24 until the next sample.
            await db.ListLeftPushAsync(HistoryListKey, entry);

            // LPUSH then LTRIM keeps the list at most MaxHistorySamples long.
            await db.ListTrimAsync(HistoryListKey, 0, MaxHistorySamples - 1);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Recording an active-users history sample failed (fail-open).");
        }
    }
}
