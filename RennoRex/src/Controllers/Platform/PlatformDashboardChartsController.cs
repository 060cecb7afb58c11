/*
 * Serves read-only chart data for the platform dashboard under platform/dashboard/charts. Every
 * action forwards to exactly one method of the injected chart service and returns that result
 * unchanged with 200 OK, so any shaping of the series happens in the service. The growth and
 * payments endpoints pass a ChartBucket read from the query string. The distribution endpoints
 * (plans, active users, assess plans, forms and sittings) take no bucket. The request's
 * cancellation token is handed on so the service can observe an aborted request.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Platform;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/dashboard/charts")]
[AuthorizePlatform]
public class PlatformDashboardChartsController : ControllerBase
{
    /// <summary>
    /// The only state the controller holds; all chart queries go through this service.
    /// </summary>
    private readonly IPlatformDashboardChartService _charts;

    public PlatformDashboardChartsController(IPlatformDashboardChartService charts)
    {
        _charts = charts;
    }

    /// <summary>
    /// A bucket value that cannot be parsed into ChartBucket fails model binding, and
    /// [ApiController] answers 400 before this runs. An omitted bucket leaves the enum's default
    /// value.
    /// </summary>
    [HttpGet("students")]
    public async Task<IActionResult> GetStudentsGrowth([FromQuery] ChartBucket bucket, CancellationToken cancellationToken)
    {
        var result = await _charts.GetStudentsGrowthAsync(bucket, cancellationToken);
        return Ok(result);
    }

    [HttpGet("staff")]
    public async Task<IActionResult> GetStaffGrowth([FromQuery] ChartBucket bucket, CancellationToken cancellationToken)
    {
        var result = await _charts.GetStaffGrowthAsync(bucket, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Returns a snapshot distribution, so no bucket is accepted here.
    /// </summary>
    [HttpGet("plans")]
    public async Task<IActionResult> GetPlanDistribution(CancellationToken cancellationToken)
    {
        var result = await _charts.GetPlanDistributionAsync(cancellationToken);
        return Ok(result);
    }

    [HttpGet("active-users")]
    public async Task<IActionResult> GetActiveUsers(CancellationToken cancellationToken)
    {
        var result = await _charts.GetActiveUsersAsync(cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// The assess routes repeat the growth and distribution pattern above for the assess side, with
    /// the same bucket handling.
    /// </summary>
    [HttpGet("assess/organisations")]
    public async Task<IActionResult> GetAssessOrganisationsGrowth([FromQuery] ChartBucket bucket, CancellationToken cancellationToken)
    {
        var result = await _charts.GetAssessOrganisationsGrowthAsync(bucket, cancellationToken);
        return Ok(result);
    }

    [HttpGet("assess/events")]
    public async Task<IActionResult> GetAssessEventsGrowth([FromQuery] ChartBucket bucket, CancellationToken cancellationToken)
    {
        var result = await _charts.GetAssessEventsGrowthAsync(bucket, cancellationToken);
        return Ok(result);
    }

    [HttpGet("assess/candidates")]
    public async Task<IActionResult> GetAssessCandidatesGrowth([FromQuery] ChartBucket bucket, CancellationToken cancellationToken)
    {
        var result = await _charts.GetAssessCandidatesGrowthAsync(bucket, cancellationToken);
        return Ok(result);
    }

    [HttpGet("assess/plans")]
    public async Task<IActionResult> GetAssessOrganisationPlans(CancellationToken cancellationToken)
    {
        var result = await _charts.GetAssessOrganisationPlansAsync(cancellationToken);
        return Ok(result);
    }

    [HttpGet("assess/forms")]
    public async Task<IActionResult> GetAssessFormKinds(CancellationToken cancellationToken)
    {
        var result = await _charts.GetAssessFormKindsAsync(cancellationToken);
        return Ok(result);
    }

    [HttpGet("assess/sittings")]
    public async Task<IActionResult> GetAssessSittingStatuses(CancellationToken cancellationToken)
    {
        var result = await _charts.GetAssessSittingStatusesAsync(cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Takes a bucket like the growth charts. The result is returned as the service builds it.
    /// </summary>
    [HttpGet("payments")]
    public async Task<IActionResult> GetPaymentsReceived([FromQuery] ChartBucket bucket, CancellationToken cancellationToken)
    {
        var result = await _charts.GetPaymentsReceivedAsync(bucket, cancellationToken);
        return Ok(result);
    }
}
