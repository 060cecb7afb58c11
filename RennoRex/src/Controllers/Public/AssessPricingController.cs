/*
 * Serves the public assessment pricing snapshot through two GET routes that share one cache-aside
 * helper. The root route requires the x-landing-page header to match a stored landing-page token,
 * while the signup route needs no header. On a cache miss the helper builds pricing from the plan
 * service and stores it, so later calls on either route reuse that snapshot.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Caching;
using RalleTo.Application.Assess;
using RalleTo.Application.Common;

namespace RennoRex.Controllers.Public;

[ApiController]
[Route("public/assess-pricing")]
public class AssessPricingController : ControllerBase
{
    private readonly IAssessPlanService _plans;
    private readonly IAppInformationService _appInfo;
    private readonly IPublicAssessPricingCache _cache;

    public AssessPricingController(
        IAssessPlanService plans,
        IAppInformationService appInfo,
        IPublicAssessPricingCache cache)
    {
        _plans = plans;
        _appInfo = appInfo;
        _cache = cache;
    }

    [HttpGet]
    public async Task<IActionResult> Get(CancellationToken cancellationToken)
    {
        // Only callers that send the shared landing-page token get this response;
        // blocking direct anonymous hits reduces CPU/bandwidth from scripted crawls.
        var expectedToken = await _appInfo.GetStringAsync("LandingPageToken", cancellationToken);
        HttpContext.Request.Headers.TryGetValue("x-landing-page", out var provided);
        // A missing or blank stored token rejects every caller with 401, so the root route stays
        // closed until the token setting has a value; the header match is case-sensitive.
        if (string.IsNullOrWhiteSpace(expectedToken) ||
            !string.Equals(provided.ToString(), expectedToken, StringComparison.Ordinal))
        {
            return Unauthorized();
        }

        var pricing = await GetCachedPricingAsync(cancellationToken);
        return Ok(pricing);
    }

    [HttpGet("signup")]
    [AllowAnonymous]
    public async Task<IActionResult> GetForSignup(CancellationToken cancellationToken)
    {
        // No token header required here; uses the same cached snapshot as the endpoint above.
        var pricing = await GetCachedPricingAsync(cancellationToken);
        return Ok(pricing);
    }

    private async Task<PublicAssessPricingDto> GetCachedPricingAsync(CancellationToken cancellationToken)
    {
        var cached = await _cache.GetAsync(cancellationToken);
        // Any non-null cached value is returned as is, without consulting the plan service.
        if (cached is not null)
            return cached;

        var pricing = await _plans.GetPublicPricingAsync(cancellationToken);
        await _cache.SetAsync(pricing, cancellationToken);
        return pricing;
    }
}
