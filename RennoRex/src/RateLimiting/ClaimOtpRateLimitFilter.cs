using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using RalleTo.Application.Parents;
using StackExchange.Redis;

namespace RennoRex.RateLimiting;

public sealed class ClaimOtpRateLimitAttribute : TypeFilterAttribute
{
    /// <summary>
    /// Resolved through TypeFilterAttribute so the filter receives Redis and the logger from DI.
    /// </summary>
    public ClaimOtpRateLimitAttribute() : base(typeof(ClaimOtpRateLimitFilter)) { }
}

/// <summary>
/// Throttle for claim OTPs. Two fixed 5-minute Redis buckets (IP and phone number), both
/// hard-blocking above <see cref="PermitLimit"/>.
/// </summary>
public sealed class ClaimOtpRateLimitFilter : IAsyncActionFilter
{
    private const int PermitLimit = 5;
    private static readonly TimeSpan Window = TimeSpan.FromMinutes(5);
    private readonly IConnectionMultiplexer _redis;
    private readonly ILogger<ClaimOtpRateLimitFilter> _logger;

    public ClaimOtpRateLimitFilter(IConnectionMultiplexer redis, ILogger<ClaimOtpRateLimitFilter> logger)
    {
        _redis = redis;
        _logger = logger;
    }

    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        // Every request without a remote address shares the single "unknown" IP bucket.
        var ip = context.HttpContext.Connection.RemoteIpAddress?.ToString() ?? "unknown";
        // The phone is taken from the first ClaimStudentOtpRequest argument; with none, or a blank
        // number, only the IP bucket applies.
        var phone = context.ActionArguments.Values
            .OfType<ClaimStudentOtpRequest>()
            .FirstOrDefault()
            ?.PhoneNumber?.Trim();

        try
        {
            var db = _redis.GetDatabase();
            var ipBlocked = await IsOverLimitAsync(db, $"rl:claim-ip:{ip}");
            // The phone bucket is still incremented when the IP is already blocked, so blocked
            // attempts count against both.
            var phoneBlocked = !string.IsNullOrEmpty(phone) && await IsOverLimitAsync(db, $"rl:claim-phone:{phone}");
            if (ipBlocked || phoneBlocked)
            {
                // The message is an array of strings, the shape clients read errors in.
                context.Result = new ObjectResult(new { message = new[] { "Too many attempts. Please try again later." } })
                {
                    StatusCode = StatusCodes.Status429TooManyRequests
                };
                return;
            }
        }
        catch (Exception ex)
        {
            // Fail open — never block legitimate traffic because Redis blipped.
            _logger.LogWarning(ex, "Claim OTP rate-limit check failed; allowing the request (fail-open).");
        }

        // Runs only when neither bucket is over the limit or the check threw.
        await next();
    }

    private static async Task<bool> IsOverLimitAsync(IDatabase db, string key)
    {
        // Each attempt counts, including refused ones, so retries during a block keep the counter
        // above the limit until the key expires.
        var count = await db.StringIncrementAsync(key);
        if (count == 1 || await db.KeyTimeToLiveAsync(key) is null)
        {
            // Expiry is set on the first hit, giving a fixed 5-minute window, and on any later
            // hit that finds the key without an expiry.
            await db.KeyExpireAsync(key, Window);
        }

        // Attempts 1 to 5 pass and the sixth is blocked.
        return count > PermitLimit;
    }
}
