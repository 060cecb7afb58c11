using Microsoft.Extensions.Diagnostics.HealthChecks;

using StackExchange.Redis;

namespace RennoRex.HealthChecks;

/// <summary>
/// Pings the shared StackExchange.Redis connection multiplexer so the health
/// endpoint can report when Redis is unreachable.
/// </summary>
public sealed class RedisHealthCheck : IHealthCheck
{
    private readonly IConnectionMultiplexer _redis;

    public RedisHealthCheck(IConnectionMultiplexer redis)
    {
        _redis = redis;
    }

    public async Task<HealthCheckResult> CheckHealthAsync(
        HealthCheckContext context,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Any ping failure or exception is reported as Unhealthy rather than thrown, so the
            // health endpoint still responds.
            var latency = await _redis.GetDatabase().PingAsync();
            // Latency is rounded to whole milliseconds, e.g. 1.6 ms is shown as "2ms".
            return HealthCheckResult.Healthy($"Redis responded in {latency.TotalMilliseconds:0}ms.");
        }
        catch (Exception ex)
        {
            return HealthCheckResult.Unhealthy("Redis ping failed.", exception: ex);
        }
    }
}
