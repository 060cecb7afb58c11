/*
 * Serves the platform dashboard's notch summary as a single read-only GET for callers who pass the
 * platform authorization attribute, returning the notch service's result with 200.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Common;
using RalleTo.Application.Platform;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/notch-summary")]
[RennoRex.Authorization.AuthorizePlatform]
public class PlatformNotchController : ControllerBase
{
    private readonly IPlatformNotchService _notch;

    public PlatformNotchController(IPlatformNotchService notch)
    {
        _notch = notch;
    }

    /// <summary>The platform dashboard's notch summary.</summary>
    [HttpGet]
    public async Task<IActionResult> GetSummary(CancellationToken cancellationToken)
        => Ok(await _notch.GetSummaryAsync(cancellationToken));
}
