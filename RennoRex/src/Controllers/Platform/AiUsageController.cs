/*
 * Exposes two read-only platform endpoints, behind the ai-usage.view permission, that pass AI
 * usage queries to the injected usage service and return its result unchanged as 200 OK. One
 * returns a per-school summary; the other packs query-string filters and paging into a log query
 * before calling the service.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.AI;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/ai-usage")]
[HasPlatformPermission("ai-usage.view")]
public class AiUsageController : ControllerBase
{
    private readonly IAiUsageService _usage;

    public AiUsageController(IAiUsageService usage)
    {
        _usage = usage;
    }

    /// <summary>
    /// Per-school summary of AI usage.
    /// </summary>
    [HttpGet("schools")]
    public async Task<IActionResult> GetSchoolSummary(CancellationToken cancellationToken)
    {
        var result = await _usage.GetSchoolSummaryAsync(cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Paginated log of AI invocations.
    /// </summary>
    [HttpGet("logs")]
    public async Task<IActionResult> GetLogs(
        [FromQuery] Guid? schoolId,
        [FromQuery] bool? succeededOnly,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        CancellationToken cancellationToken = default)
    {
        // Filters stay nullable and are passed through untouched; page and pageSize fall back to 1
        // and 20 only when the query string omits them, and no range checks happen here.
        var query = new AiUsageLogQuery
        {
            SchoolId = schoolId,
            SucceededOnly = succeededOnly,
            Page = page,
            PageSize = pageSize,
        };

        var result = await _usage.GetLogsAsync(query, cancellationToken);
        return Ok(result);
    }
}
