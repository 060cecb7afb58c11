/*
 * Gathers the audit filters from the query string into one AssessAuditQuery, hands it to the audit
 * service and returns its page as-is. A second endpoint returns AssessAuditEvents.All so clients
 * can build the event filter from it.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Assess;

namespace RennoRex.Controllers.Platform;

/// <summary>
/// Read-only window onto the Assess audit stream, across every organization.
/// </summary>
[ApiController]
[Route("platform/assess/audit")]
[HasPlatformPermission("settings.manage")]
public class PlatformAssessAuditController : ControllerBase
{
    private readonly IAssessAuditService _audit;

    public PlatformAssessAuditController(IAssessAuditService audit)
    {
        _audit = audit;
    }

    [HttpGet]
    public async Task<IActionResult> List(
        [FromQuery] string? search,
        [FromQuery] Guid? organizationId,
        [FromQuery(Name = "event")] string? evt,
        [FromQuery] string? outcome,
        [FromQuery] string? country,
        [FromQuery] DateTimeOffset? from,
        [FromQuery] DateTimeOffset? to,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 50,
        CancellationToken cancellationToken = default)
    {
        // The query-string key is event, a C# keyword, which is why it binds to evt. Every filter
        // may be absent, and from and to are passed as given. page defaults to 1 and pageSize to
        // 50.
        var query = new AssessAuditQuery
        {
            Search = search,
            OrganizationId = organizationId,
            Event = evt,
            Outcome = outcome,
            Country = country,
            From = from,
            To = to,
            Page = page,
            PageSize = pageSize,
        };

        var result = await _audit.ListAsync(query, cancellationToken);
        return Ok(result);
    }

    /// <summary>The event vocabulary, so the UI filter never drifts from what's real.</summary>
    [HttpGet("events")]
    public IActionResult Events() => Ok(AssessAuditEvents.All);
}
