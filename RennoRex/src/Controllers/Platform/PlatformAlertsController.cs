/*
 * Lists platform alerts page by page and creates new ones, passing the caller's name to the alert
 * service as the reviewer.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using System.Security.Claims;
using RennoRex.Authorization;
using RalleTo.Application.Alerts;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/alerts")]
[HasPlatformPermission("alerts.manage")]
public class PlatformAlertsController : ControllerBase
{
    private readonly IAlertService _alerts;

    public PlatformAlertsController(IAlertService alerts)
    {
        _alerts = alerts;
    }

    [HttpGet]
    public async Task<IActionResult> GetAll([FromQuery] int page = 1, [FromQuery] int pageSize = 20, CancellationToken cancellationToken = default)
    {
        var result = await _alerts.GetAllAsync(page, pageSize, cancellationToken);
        return Ok(result);
    }

    [HttpPost]
    public async Task<IActionResult> Create([FromBody] CreateAlertRequest request, CancellationToken cancellationToken)
    {
        // Falls back to a generic label when the token carries no Name claim, so the service
        // always receives a non-null reviewer.
        var reviewer = User.FindFirstValue(ClaimTypes.Name) ?? "A platform admin";
        var result = await _alerts.CreateAsync(request, reviewer, cancellationToken);
        // The service result is returned with 200 as-is, without checking whether it succeeded.
        return Ok(result);
    }
}
