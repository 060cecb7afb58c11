using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;

namespace RennoRex.Filters;

/// <summary>
/// Returns 402 when a school's subscription ended and the grace period has
/// lapsed, so suspended schools lose app access until they renew and payment
/// is confirmed. Reads the subscription_ends_at claim first and falls back to
/// the school row when the token does not carry it. SignalR hubs are
/// exempt (long-lived connections), as is SchoolController's billing read
/// surface. query-allowlist: school row read, gated by the claim.
/// </summary>
public class SchoolSubscriptionFilter : IAsyncActionFilter
{
    private readonly IApplicationDbContext _db;
    private readonly IAppInformationService _appInfo;
    private readonly IConfiguration _config;

    public SchoolSubscriptionFilter(
        IApplicationDbContext db,
        IAppInformationService appInfo,
        IConfiguration config)
    {
        _db = db;
        _appInfo = appInfo;
        _config = config;
    }

    /// <summary>
    /// Anonymous requests, routes without a schoolId guid and skipped actions all pass straight
    /// through.
    /// </summary>
    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var skip = context.ActionDescriptor.EndpointMetadata
            .OfType<SkipSubscriptionCheckAttribute>().Any();

        if (!skip &&
            context.RouteData.Values.TryGetValue("schoolId", out var schoolIdRaw) &&
            Guid.TryParse(schoolIdRaw?.ToString(), out var schoolId))
        {
            // Only gate the school the token actually belongs to — routes for
            // other schools are rejected downstream by CheckSchoolAccess.
            var user = context.HttpContext.User;
            var tokenSchool = user.FindFirst("school_id")?.Value;
            if (Guid.TryParse(tokenSchool, out var tokenSchoolId) && tokenSchoolId == schoolId)
            {
                // Claim first, school row as fallback. A null end date
                // (no subscription end) admits.
                var endsAt = TryReadEndsAtClaim(user, out var claimEndsAt)
                    ? claimEndsAt
                    : await _db.Schools
                        .Where(s => s.Id == schoolId)
                        .Select(s => s.SubscriptionEndsAt)
                        .FirstOrDefaultAsync();

                if (endsAt is not null)
                {
                    // Grace days are resolved only for a non-null end date, so schools without one
                    // never pay for the lookup.
                    var graceDays = await SubscriptionGate.ResolveGraceDaysAsync(
                        _appInfo, _config);

                    if (SubscriptionGate.IsExpired(endsAt, graceDays))
                    {
                        // endsAt and graceDays are returned so the client can show when access
                        // stopped.
                        context.Result = new ObjectResult(new
                        {
                            kind = "subscription_ended",
                            endsAt,
                            graceDays,
                        })
                        {
                            StatusCode = StatusCodes.Status402PaymentRequired,
                        };
                        return;
                    }
                }
            }
        }

        await next();
    }

    // Mirrors SchoolSetupFilter's setup_complete claim pattern.
    private static bool TryReadEndsAtClaim(ClaimsPrincipal user, out DateTimeOffset? endsAt)
    {
        endsAt = null;
        var raw = user.FindFirst("subscription_ends_at")?.Value;
        if (raw is null) return false;
        if (DateTimeOffset.TryParse(
                raw,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.RoundtripKind,
                out var parsed))
        {
            endsAt = parsed;
        }

        return true;
    }
}
