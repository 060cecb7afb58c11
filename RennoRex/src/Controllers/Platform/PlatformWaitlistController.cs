/*
 * Lets platform admins list waitlist entries, read a summary and update an entry, forwarding each
 * request straight to IWaitlistService. Both reads require the "schools.view" permission and the
 * update requires "schools.manage".
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Waitlist;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/waitlist")]
public class PlatformWaitlistController : ControllerBase
{
    private readonly IWaitlistService _waitlist;

    public PlatformWaitlistController(IWaitlistService waitlist) => _waitlist = waitlist;

    [HttpGet]
    [HasPlatformPermission("schools.view")]
    public async Task<IActionResult> List(
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 25,
        [FromQuery] string? search = null,
        [FromQuery] string? country = null,
        [FromQuery] bool? contacted = null,
        CancellationToken cancellationToken = default)
    {
        // Paging and filters are forwarded without clamping or validation; the defaults are page 1
        // with 25 rows, and unset filters stay null.
        var result = await _waitlist.ListAsync(page, pageSize, search, country, contacted, cancellationToken);
        return Ok(result);
    }

    [HttpGet("summary")]
    [HasPlatformPermission("schools.view")]
    public async Task<IActionResult> Summary(CancellationToken cancellationToken)
    {
        var result = await _waitlist.SummaryAsync(cancellationToken);
        return Ok(result);
    }

    [HttpPut("{id:guid}")]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> Update(
        Guid id,
        [FromBody] UpdateWaitlistEntryRequest request,
        CancellationToken cancellationToken)
    {
        // The recorded actor is the name claim, else the email claim, else the literal "Platform
        // admin".
        var actor = User.FindFirst(ClaimTypes.Name)?.Value
                 ?? User.FindFirst(ClaimTypes.Email)?.Value
                 ?? "Platform admin";
        var result = await _waitlist.UpdateAsync(id, request, actor, cancellationToken);
        // Success returns the updated data with 200; failure returns the service errors with 400.
        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { errors = result.Errors });
    }
}
