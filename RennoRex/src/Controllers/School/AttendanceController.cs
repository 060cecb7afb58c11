/*
 * Serves school-scoped attendance over HTTP: a paged class roster for one date, marking
 * attendance, submitting or reopening a day, and a per-student term summary. Every action first
 * calls the inherited CheckSchoolAccess with the route's school id and returns its result
 * unchanged when it is non-null. Otherwise it delegates to IAttendanceService, passing
 * CurrentActor on writes. A successful result becomes 200 or 204, and any failure becomes 400 with
 * the service's error list.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Attendance;

namespace RennoRex.Controllers.School;

/// <summary>
/// The guid constraint means a non-GUID schoolId segment does not match this route at all.
/// </summary>
[Route("school/{schoolId:guid}/attendance")]
public class AttendanceController : SchoolScopedControllerBase
{
    private readonly IAttendanceService _attendance;

    public AttendanceController(IAttendanceService attendance)
    {
        _attendance = attendance;
    }

    /// <summary>
    /// All filters come from the query string, and page and pageSize default to 1 and 25 when
    /// omitted. No range checks happen here, so values such as page=0 reach the service unchanged.
    /// </summary>
    [HttpGet("roster")]
    [HasPermission("attendance.view")]
    public async Task<IActionResult> GetRoster(
        Guid schoolId,
        [FromQuery] Guid academicYearId,
        [FromQuery] Guid classRoomId,
        [FromQuery] Guid termId,
        [FromQuery] DateOnly date,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 25,
        [FromQuery] string? search = null,
        CancellationToken cancellationToken = default)
    {
        // The check runs before the service is called, so a refused school never reaches the
        // attendance service.
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult is not null) return accessResult;

        var result = await _attendance.GetRosterAsync(
            schoolId,
            new AttendanceRosterQuery { AcademicYearId = academicYearId, ClassRoomId = classRoomId, TermId = termId, Date = date, Page = page, PageSize = pageSize, Search = search },
            cancellationToken);

        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>
    /// Mark is bound to PUT. Its request is read without an explicit source attribute, so the
    /// framework's default binding applies.
    /// </summary>
    [HttpPut("mark")]
    [HasPermission("attendance.mark")]
    public async Task<IActionResult> Mark(
        Guid schoolId,
        MarkAttendanceRequest request,
        CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult is not null) return accessResult;

        var result = await _attendance.MarkAsync(schoolId, request, CurrentActor, cancellationToken);
        // The service's data is wrapped under a named field, so a result of 3 is returned as
        // {"upsertedCount": 3}.
        return result.Succeeded ? Ok(new { upsertedCount = result.Data }) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("submit")]
    [HasPermission("attendance.mark")]
    public async Task<IActionResult> SubmitDay(
        Guid schoolId,
        AttendanceContext request,
        CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult is not null) return accessResult;

        var result = await _attendance.SubmitDayAsync(schoolId, request, CurrentActor, cancellationToken);
        // Success returns 204 with no body.
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    /// <summary>
    /// Reopening a day needs attendance.manage rather than attendance.mark, so a caller who can
    /// submit a day may still be refused here.
    /// </summary>
    [HttpPost("unsubmit")]
    [HasPermission("attendance.manage")]
    public async Task<IActionResult> UnsubmitDay(
        Guid schoolId,
        AttendanceContext request,
        CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult is not null) return accessResult;

        var result = await _attendance.UnsubmitDayAsync(schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    [HttpGet("students/{enrollmentId:guid}/terms/{termId:guid}/summary")]
    [HasPermission("attendance.view")]
    public async Task<IActionResult> GetStudentSummary(
        Guid schoolId,
        Guid enrollmentId,
        Guid termId,
        CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult is not null) return accessResult;

        var result = await _attendance.GetStudentSummaryAsync(schoolId, enrollmentId, termId, cancellationToken);
        // Every failure maps to 400 with the errors, whatever the service's reason.
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }
}
