using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using RalleTo.Application.SchoolSignup;
using StackExchange.Redis;

namespace RennoRex.RateLimiting;

/// <summary>
/// `[SchoolSignupStartRateLimit]` attribute. Applied in place of hand-writing
/// `[TypeFilter(typeof(SchoolSignupStartRateLimitFilter))]` on the action.
/// </summary>
public sealed class SchoolSignupStartRateLimitAttribute : TypeFilterAttribute
{
    public SchoolSignupStartRateLimitAttribute() : base(typeof(SchoolSignupStartRateLimitFilter)) { }
}

/// <summary>
/// Rate-limits the start of school signup with two independent fixed windows: 5 attempts per IP per hour
/// and 5 per submitted admin email per hour, each window opened by its first hit (`INCR`, then `EXPIRE`
/// on the first count). Either window being exceeded is enough to produce a 429. Fails open on a Redis
/// error — a Redis outage must not block school signup.
/// </summary>
public sealed class SchoolSignupStartRateLimitFilter : IAsyncActionFilter
{
    private const int PermitLimit = 5;
    private static readonly TimeSpan Window = TimeSpan.FromHours(1);

    private readonly IConnectionMultiplexer _redis;
    private readonly ILogger<SchoolSignupStartRateLimitFilter> _logger;

    public SchoolSignupStartRateLimitFilter(IConnectionMultiplexer redis, ILogger<SchoolSignupStartRateLimitFilter> logger)
    {
        _redis = redis;
        _logger = logger;
    }

    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var ip = context.HttpContext.Connection.RemoteIpAddress?.ToString() ?? "unknown";
        // The email is trimmed and lower-cased so case or whitespace variants of one address share
        // a bucket.
        var email = context.ActionArguments.Values
            .OfType<StartSchoolSignupRequest>()
            .FirstOrDefault()
            ?.AdminEmail?.Trim().ToLowerInvariant();

        try
        {
            var db = _redis.GetDatabase();

            // Both counters are incremented on every request, even a rejected one, so rejections
            // keep each window full until it expires.
            var ipBlocked = await IsOverLimitAsync(db, $"rl:school-signup-ip:{ip}");
            // With no email submitted only the address limit applies; the short-circuit also means
            // no email counter is touched.
            var emailBlocked = !string.IsNullOrEmpty(email) && await IsOverLimitAsync(db, $"rl:school-signup-email:{email}");

            if (ipBlocked || emailBlocked)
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
            _logger.LogWarning(ex, "School signup rate-limit check failed; allowing the request (fail-open).");
        }

        await next();
    }

    private static async Task<bool> IsOverLimitAsync(IDatabase db, string key)
    {
        // The first hit sets a one-hour expiry, so the sixth request within that hour returns
        // true.
        var count = await db.StringIncrementAsync(key);
        if (count == 1 || await db.KeyTimeToLiveAsync(key) is null)
        {
            await db.KeyExpireAsync(key, Window);
        }

        return count > PermitLimit;
    }
}
