using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using RalleTo.Application.Common;
using StackExchange.Redis;

namespace RennoRex.RateLimiting;

/// <summary>
/// Attribute factories for the abuse-prone public-auth endpoints. Each applies `RateLimitFilter` (below)
/// with its own capacity/window via `Arguments`.
///
/// `keyPrefix` is a per-endpoint *bucket* label: the final Redis key is built from it by
/// `RateLimitFilter.OnActionExecutionAsync` (`"rl:" + prefix + ":" + ip`).
/// </summary>
public sealed class LoginRateLimitAttribute : TypeFilterAttribute
{
    /// <summary>
    /// At most 10 login requests per address per 5 minutes; the 11th in that window gets a 429.
    /// </summary>
    public LoginRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        Arguments = ["login", 10, TimeSpan.FromMinutes(5)];
    }
}

public sealed class ClaimRateLimitAttribute : TypeFilterAttribute
{
    public ClaimRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        // Claim is the tightest bucket, 5 per address per hour.
        Arguments = ["claim", 5, TimeSpan.FromHours(1)];
    }
}

public sealed class AdmissionsRateLimitAttribute : TypeFilterAttribute
{
    public AdmissionsRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        Arguments = ["admissions", 10, TimeSpan.FromHours(1)];
    }
}

public sealed class SchoolSignupRateLimitAttribute : TypeFilterAttribute
{
    public SchoolSignupRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        Arguments = ["school-signup", 10, TimeSpan.FromHours(1)];
    }
}

public sealed class WaitlistRateLimitAttribute : TypeFilterAttribute
{
    public WaitlistRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        Arguments = ["waitlist", 600, TimeSpan.FromHours(1)];
    }
}

public sealed class TwoFactorRateLimitAttribute : TypeFilterAttribute
{
    public TwoFactorRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        Arguments = ["2fa-verify", 10, TimeSpan.FromMinutes(15)];
    }
}

/// <summary>
/// Shared IP-keyed action filter behind the attributes above: an `INCR` counter whose fixed window is
/// opened by the first hit's `EXPIRE`.
///
/// Fails open: a Redis outage must not lock anyone out of login, so any Redis failure logs and lets the
/// request through.
/// </summary>
public sealed class RateLimitFilter : IAsyncActionFilter
{
    private readonly string _keyPrefix;
    private readonly int _permitLimit;
    private readonly TimeSpan _window;
    private readonly IConnectionMultiplexer _redis;
    private readonly ILogger<RateLimitFilter> _logger;

    public RateLimitFilter(
        string keyPrefix,
        int permitLimit,
        TimeSpan window,
        IConnectionMultiplexer redis,
        ILogger<RateLimitFilter> logger)
    {
        _keyPrefix = keyPrefix;
        _permitLimit = permitLimit;
        _window = window;
        _redis = redis;
        _logger = logger;
    }

    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        // Every caller with no known remote address shares the single "unknown" bucket.
        var ip = context.HttpContext.Connection.RemoteIpAddress?.ToString() ?? "unknown";
        // The prefix keeps each endpoint's counter separate, so hitting one limit does not consume
        // another endpoint's budget.
        var key = $"rl:{_keyPrefix}:{ip}";

        try
        {
            var db = _redis.GetDatabase();

            var count = await db.StringIncrementAsync(key);
            // The first hit sets the expiry, as does a later hit that finds the key without one, so
            // the window is fixed from that hit and later hits never extend it.
            if (count == 1 || await db.KeyTimeToLiveAsync(key) is null)
            {
                await db.KeyExpireAsync(key, _window);
            }

            // Rejected requests are still counted, so continued attempts do not open any new room
            // until the key expires.
            if (count > _permitLimit)
            {
                context.Result = new ObjectResult(new { errors = new[] { "Too many attempts. Please try again later." } })
                {
                    StatusCode = StatusCodes.Status429TooManyRequests
                };
                return;
            }
        }
        catch (Exception ex)
        {
            // No result is set here, so the request proceeds to the action as if under the limit.
            _logger.LogWarning(ex, "Rate-limit check failed; allowing the request (fail-open).");
        }

        await next();
    }
}
