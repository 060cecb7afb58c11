/*
 * Returns whatever dashboard the service builds for the current organisation id from the base
 * controller, always as a 200 with no failure path here.
 */
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Assess;

namespace RennoRex.Controllers.Assess;

[Route("assess/dashboard")]
public class AssessDashboardController : AssessScopedControllerBase
{
    private readonly IAssessDashboardService _dashboard;

    public AssessDashboardController(IAssessDashboardService dashboard) => _dashboard = dashboard;

    [HttpGet]
    public async Task<IActionResult> Get(CancellationToken cancellationToken)
    {
        var dashboard = await _dashboard.GetAsync(CurrentOrganizationId, cancellationToken);
        return Ok(dashboard);
    }
}
