using RalleTo.Application.Assess;
using StackExchange.Redis;

namespace RennoRex.RateLimiting;

/// <summary>
/// Redis fixed window for the public demo: a per-IP cap per UTC day and a global daily cap. Fails open
/// (`Allowed`) on any Redis error, so a Redis outage downgrades the demo gracefully instead of killing it.
/// Keys use a date-scoped bucket rather than a rolling TTL window, since the budget is explicitly daily.
/// </summary>
public sealed class RedisAssessDemoThrottle : IAssessDemoThrottle
{
    private readonly IConnectionMultiplexer _redis;
    private readonly ILogger<RedisAssessDemoThrottle> _logger;

    public RedisAssessDemoThrottle(IConnectionMultiplexer redis, ILogger<RedisAssessDemoThrottle> logger)
    {
        _redis = redis;
        _logger = logger;
    }

    public async Task<AssessDemoBudget> TryTakeAsync(string ip, int perIpPerDay, int globalPerDay)
    {
        // The bucket is named by the UTC date, so every count restarts at UTC midnight regardless
        // of when the first request came.
        var dayKey = DateTime.UtcNow.ToString("yyyyMMdd");
        var ipKey = $"assess-demo:ip:{dayKey}:{ip}";
        var allKey = $"assess-demo:all:{dayKey}";
        var expiry = TimeSpan.FromDays(2); // outlives the day so yesterday's buckets age out on their own

        try
        {
            var db = _redis.GetDatabase();

            // A missing key reads as null and counts as 0 used.
            var ipCount = (long?)await db.StringGetAsync(ipKey);
            // The per-address check comes first, so an address at its cap reports IpLimited even
            // when the global cap is also full.
            if (ipCount.GetValueOrDefault() >= perIpPerDay)
            {
                return AssessDemoBudget.IpLimited;
            }

            var allCount = (long?)await db.StringGetAsync(allKey);
            if (allCount.GetValueOrDefault() >= globalPerDay)
            {
                return AssessDemoBudget.BudgetSpent;
            }

            // The counters are read and then incremented as separate steps, so requests arriving
            // together can each pass the check before either increments.
            var ipNow = await db.StringIncrementAsync(ipKey);
            if (ipNow == 1 || await db.KeyTimeToLiveAsync(ipKey) is null)
            {
                await db.KeyExpireAsync(ipKey, expiry);
            }

            // The global count is only incremented for a request that is allowed, so refused
            // requests do not use up the shared daily budget.
            var allNow = await db.StringIncrementAsync(allKey);
            if (allNow == 1 || await db.KeyTimeToLiveAsync(allKey) is null)
            {
                await db.KeyExpireAsync(allKey, expiry);
            }

            return AssessDemoBudget.Allowed;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Assess demo throttle failed; allowing the request (fail-open).");
            return AssessDemoBudget.Allowed;
        }
    }
}
