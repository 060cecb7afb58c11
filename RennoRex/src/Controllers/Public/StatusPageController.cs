/*
 * Serves the public platform status only to callers presenting the landing-page token, reading
 * through a cache before falling back to the status service. The token check runs first on every
 * request, so a rejected caller never touches the cache or the service.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Caching;
using RalleTo.Application.Common;
using RalleTo.Application.StatusPage;

namespace RennoRex.Controllers.Public;

[ApiController]
[Route("public/status")]
public class StatusPageController : ControllerBase
{
    private readonly IStatusPageService _statusPage;
    private readonly IAppInformationService _appInfo;
    private readonly IPublicStatusCache _cache;

    public StatusPageController(IStatusPageService statusPage, IAppInformationService appInfo, IPublicStatusCache cache)
    {
        _statusPage = statusPage;
        _appInfo = appInfo;
        _cache = cache;
    }

    /// <summary>
    /// Current platform status, served from cache when available.
    /// Gated to the marketing page.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> Get(CancellationToken cancellationToken)
    {
        var token = await _appInfo.GetStringAsync("LandingPageToken", cancellationToken);
        // The check fails when the LandingPageToken setting is blank, when the x-landing-page
        // header is absent, or when the header differs from the setting in any character or letter
        // case, since the comparison is ordinal.
        if (string.IsNullOrWhiteSpace(token) ||
            !HttpContext.Request.Headers.TryGetValue("x-landing-page", out var landing) ||
            !string.Equals(landing.ToString(), token, StringComparison.Ordinal))
        {
            return Unauthorized();
        }

        var cached = await _cache.GetAsync(cancellationToken);
        if (cached != null) return Ok(cached);

        // On a cache miss the freshly built status is stored before it is returned, so later calls
        // that find it cached skip the service.
        var status = await _statusPage.GetPublicStatusAsync(cancellationToken);
        await _cache.SetAsync(status, cancellationToken);
        return Ok(status);
    }
}
