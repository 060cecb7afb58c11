/*
 * Serves read-only chart data for one school's dashboard through five GET endpoints. Each endpoint
 * runs the base-class school access check first, then passes the route school id and its query
 * filter to the chart service, returning the result unchanged as 200 JSON. The controller keeps no
 * state besides the injected service, so the endpoints can be called in any order.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Dashboard;
using RennoRex.Authorization;

namespace RennoRex.Controllers.School;

/// <summary>
/// Aggregated chart data for the school dashboard cards (attendance,
/// grading by term, fees per week, expenses per month, gender ratio).
/// Read-only.
/// </summary>
[Route("school/{schoolId:guid}/dashboard/charts")]
[Produces("application/json")]
public class SchoolDashboardChartsController : SchoolScopedControllerBase
{
    /// <summary>
    /// A single chart service is shared by every action, and each chart method also receives the
    /// request's cancellation token.
    /// </summary>
    private readonly ISchoolDashboardChartService _charts;

    public SchoolDashboardChartsController(ISchoolDashboardChartService charts)
    {
        _charts = charts;
    }

    // GET /school/{schoolId}/dashboard/charts/attendance?termId=...
    [HttpGet("attendance")]
    public async Task<IActionResult> GetAttendance(
        Guid schoolId, [FromQuery] Guid termId, CancellationToken cancellationToken)
    {
        // A non-null result from the base-class check is returned as is, so the chart service is
        // never reached for a school the caller can't access; the same guard opens every action
        // below.
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        var result = await _charts.GetAttendanceAsync(schoolId, termId, cancellationToken);
        return Ok(result);
    }

    // GET /school/{schoolId}/dashboard/charts/gender-ratio
    // No dependency on the selected academic year.
    [HttpGet("gender-ratio")]
    public async Task<IActionResult> GetGenderRatio(Guid schoolId, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        var result = await _charts.GetGenderRatioAsync(schoolId, cancellationToken);
        return Ok(result);
    }

    // GET /school/{schoolId}/dashboard/charts/fees-weekly?academicYearId=...
    [HttpGet("fees-weekly")]
    public async Task<IActionResult> GetFeesWeekly(
        Guid schoolId, [FromQuery] Guid academicYearId, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        // Fees and grading are filtered by academic year while attendance takes a single term, so
        // each card must send the matching kind of id.
        var result = await _charts.GetFeesWeeklyAsync(schoolId, academicYearId, cancellationToken);
        return Ok(result);
    }

    // GET /school/{schoolId}/dashboard/charts/grading?academicYearId=...
    [HttpGet("grading")]
    public async Task<IActionResult> GetGrading(
        Guid schoolId, [FromQuery] Guid academicYearId, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        var result = await _charts.GetGradingByTermAsync(schoolId, academicYearId, cancellationToken);
        return Ok(result);
    }

    // GET /school/{schoolId}/dashboard/charts/expenses-monthly?from=2026-01-01&to=2026-09-30
    [HttpGet("expenses-monthly")]
    public async Task<IActionResult> GetExpensesMonthly(
        Guid schoolId,
        [FromQuery] DateOnly from,
        [FromQuery] DateOnly to,
        CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        // Only a reversed range is rejected: equal dates pass as a one-day range, while a `to`
        // five days before `from` returns 400 without calling the service.
        if (to < from)
        {
            // The message field is an array of strings, not a single string, so clients reading
            // this error should expect a list.
            return BadRequest(new { message = new[] { "The end date can't be before the start date." } });
        }

        var result = await _charts.GetExpensesMonthlyAsync(schoolId, from, to, cancellationToken);
        return Ok(result);
    }
}
