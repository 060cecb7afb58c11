/*
 * Backs the public waitlist form with a country list and a join action, both open to anonymous
 * callers but answered only when the x-landing-page header matches the LandingPageToken setting.
 * IsLandingAsync performs that check for both actions, and Join then hands the request to the
 * waitlist service with the source fixed to "landing".
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RennoRex.RateLimiting;
using RalleTo.Application.Common;
using RalleTo.Application.Waitlist;

namespace RennoRex.Controllers.Public;

[ApiController]
[Route("public/waitlist")]
public class WaitlistController : ControllerBase
{
    private readonly IWaitlistService _waitlist;
    private readonly IAppInformationService _appInfo;

    public WaitlistController(IWaitlistService waitlist, IAppInformationService appInfo)
    {
        _waitlist = waitlist;
        _appInfo = appInfo;
    }

    /// <summary>
    /// Country options for the waitlist form.
    /// </summary>
    [HttpGet("countries")]
    [AllowAnonymous]
    public async Task<IActionResult> Countries(CancellationToken cancellationToken)
    {
        if (!await IsLandingAsync(cancellationToken)) return Unauthorized();

        // The entry keyed "XX" sorts after every other entry; the rest are ordered by display name
        // with ordinal comparison, so uppercase letters sort before lowercase and accented names
        // after plain ASCII ones.
        return Ok(WaitlistCountries.Names
            .OrderBy(kv => kv.Key == "XX" ? 1 : 0)
            .ThenBy(kv => kv.Value, StringComparer.Ordinal)
            .Select(kv => new { code = kv.Key, name = kv.Value }));
    }

    /// <summary>
    /// Adds an entry to the waitlist.
    /// Gated to the marketing page.
    /// </summary>
    [HttpPost]
    [AllowAnonymous]
    [WaitlistRateLimit]
    public async Task<IActionResult> Join(JoinWaitlistRequest request, CancellationToken cancellationToken)
    {
        if (!await IsLandingAsync(cancellationToken)) return Unauthorized();

        var result = await _waitlist.JoinAsync(request, "landing", cancellationToken);
        // Success returns the service's data payload with 200; failure returns its error list with
        // 400.
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    private async Task<bool> IsLandingAsync(CancellationToken cancellationToken)
    {
        var token = await _appInfo.GetStringAsync("LandingPageToken", cancellationToken);
        // Fails closed: with no token configured, every request to both actions gets 401, and a
        // header match must be exact and case-sensitive.
        return !string.IsNullOrWhiteSpace(token) &&
               HttpContext.Request.Headers.TryGetValue("x-landing-page", out var landing) &&
               string.Equals(landing.ToString(), token, StringComparison.Ordinal);
    }
}
