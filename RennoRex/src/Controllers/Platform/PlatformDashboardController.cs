/*
 * Exposes the platform dashboard summary at platform/dashboard. A GET reads it and a POST to
 * refresh runs a separate service call; both return the service's result with 200 OK.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Platform;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/dashboard")]
[AuthorizePlatform]
public class PlatformDashboardController : ControllerBase
{
    private readonly IPlatformDashboardService _dashboard;

    public PlatformDashboardController(IPlatformDashboardService dashboard) => _dashboard = dashboard;

    [HttpGet]
    public async Task<IActionResult> Get(CancellationToken cancellationToken)
    {
        var result = await _dashboard.GetAsync(cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Uses POST, not GET, because it calls a different service method than Get rather than
    /// rereading the same data.
    /// </summary>
    [HttpPost("refresh")]
    public async Task<IActionResult> Refresh(CancellationToken cancellationToken)
    {
        var result = await _dashboard.RefreshExternalAsync(cancellationToken);
        return Ok(result);
    }
}
