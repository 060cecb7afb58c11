/*
 * Returns the school-wide dashboard summary for one school: a single GET runs the base-class
 * access check and, if it passes, returns the dashboard service result as 200 JSON.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Dashboard;
using RennoRex.Authorization;

namespace RennoRex.Controllers.School;

/// <summary>
/// School-wide summary data for the Dashboard card.
/// </summary>
[Route("school/{schoolId:guid}/dashboard")]
[Produces("application/json")]
public class SchoolDashboardController : SchoolScopedControllerBase
{
    private readonly ISchoolDashboardService _dashboard;

    public SchoolDashboardController(ISchoolDashboardService dashboard)
    {
        _dashboard = dashboard;
    }

    // GET /school/{schoolId}/dashboard
    // No academic-year dependency — these counts are school-wide.
    [HttpGet]
    public async Task<IActionResult> Get(Guid schoolId, CancellationToken cancellationToken)
    {
        // Any non-null check result ends the request before the service is called.
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        var dto = await _dashboard.GetAsync(schoolId, cancellationToken);
        return Ok(dto);
    }
}
