/*
 * Serves the list of active plans to the landing page. Callers must send a shared token in the
 * x-landing-page header that matches the stored LandingPageToken value. After that check, a cached
 * list is returned if present. Otherwise all plans are loaded, filtered to the active ones, stored
 * in the cache and returned.
 */
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Common;
using RalleTo.Application.Plans;
using RennoRex.Caching;

namespace RennoRex.Controllers.Public;

[ApiController]
[Route("public/plans")]
public class PlansController : ControllerBase
{
    private readonly IPlanService _plans;
    private readonly IAppInformationService _appInfo;
    private readonly IPublicPlansCache _cache;

    public PlansController(IPlanService plans, IAppInformationService appInfo, IPublicPlansCache cache)
    {
        _plans = plans;
        _appInfo = appInfo;
        _cache = cache;
    }

    [HttpGet]
    public async Task<IActionResult> List(CancellationToken cancellationToken)
    {
        var token = await _appInfo.GetStringAsync("LandingPageToken", cancellationToken);
        HttpContext.Request.Headers.TryGetValue("x-landing-page", out var headerValue);

        // Same check as the Renvovex Lite routes: a blank stored token rejects everyone, and the
        // header must match exactly.
        if (string.IsNullOrWhiteSpace(token) || !string.Equals(headerValue.ToString(), token, StringComparison.Ordinal))
        {
            return Unauthorized();
        }

        // A non-null cache hit skips the plan service entirely.
        var cached = await _cache.GetAsync(cancellationToken);
        if (cached is not null)
        {
            return Ok(cached);
        }

        var all = await _plans.GetAllAsync(cancellationToken);
        // Only the filtered list is cached, so cached and freshly built responses contain the same
        // plans.
        var active = all.Where(p => p.IsActive).ToList();
        await _cache.SetAsync(active, cancellationToken);

        return Ok(active);
    }
}
