/*
 * Exposes a school's timetable endpoints and hands each request to the timetable service, turning
 * its result into an HTTP response. Every action first runs the school access check and returns
 * its result unchanged when it refuses, so the service is only reached for an allowed school id.
 * Service results carry Succeeded, Data and Errors: success gives 200 with the data, or 204 for
 * deletes and for setting a class's period group. Failure gives 404 on most reads and 400 on every
 * write, always inside an errors object. The database context is used only by the personal
 * schedule endpoint, which turns the signed-in user into a staff id before calling the service.
 */
using System.Net.Mime;
using RennoRex.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;
using RalleTo.Application.Common;
using RalleTo.Application.Timetables;
using RalleTo.Domain.Entities;
using EvvoRix.Reports;

namespace RennoRex.Controllers.School;

/// <summary>
/// School timetables — period groups, their periods, class subject setup
/// and the per-class timetable grid.
/// </summary>
[Route("school/{schoolId:guid}/timetable")]
public class TimetableController : SchoolScopedControllerBase
{
    /// <summary>
    /// Does all of the timetable work; each action below only checks access, calls one of its
    /// methods and maps the outcome to a status code.
    /// </summary>
    private readonly ITimetableService _timetable;
    /// <summary>
    /// Read only by GetMySchedule, to find the caller's staff id; no other action queries the
    /// database directly.
    /// </summary>
    private readonly IApplicationDbContext _db;

    public TimetableController(ITimetableService timetable, IApplicationDbContext db)
    {
        _timetable = timetable;
        _db = db;
    }

    // Period groups of a school.

    /// <summary>All the school's period groups.</summary>
    [HttpGet("period-groups")]
    [HasPermission("timetable.view")]
    public async Task<IActionResult> GetPeriodGroups(Guid schoolId, CancellationToken cancellationToken)
    {
        // A non-null result means access was refused and is returned as is, so the service is
        // never called; the same guard opens every action. This read has no failure branch, so the
        // service's list always comes back as 200.
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        var items = await _timetable.GetPeriodGroupsAsync(schoolId, cancellationToken);
        return Ok(items);
    }

    /// <summary>Create a period group.</summary>
    [HttpPost("period-groups")]
    [HasPermission("timetable.manage")]
    public async Task<IActionResult> CreatePeriodGroup(Guid schoolId, SaveTimetablePeriodGroupRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        var result = await _timetable.CreatePeriodGroupAsync(schoolId, request, cancellationToken);
        // A failed save becomes 400 with the service's messages wrapped as an errors property, the
        // body shape every failure in this controller uses.
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>Update a period group.</summary>
    [HttpPut("period-groups/{groupId:guid}")]
    [HasPermission("timetable.manage")]
    public async Task<IActionResult> UpdatePeriodGroup(Guid schoolId, Guid groupId, SaveTimetablePeriodGroupRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        var result = await _timetable.UpdatePeriodGroupAsync(schoolId, groupId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>Delete a period group.</summary>
    [HttpDelete("period-groups/{groupId:guid}")]
    [HasPermission("timetable.manage")]
    public async Task<IActionResult> DeletePeriodGroup(Guid schoolId, Guid groupId, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        var result = await _timetable.DeletePeriodGroupAsync(schoolId, groupId, cancellationToken);
        // A successful delete answers 204 with no body, so the client gets nothing back to read.
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    // Periods within a group.

    /// <summary>The periods of one period group.</summary>
    [HttpGet("period-groups/{groupId:guid}/periods")]
    [HasPermission("timetable.view")]
    public async Task<IActionResult> GetPeriods(Guid schoolId, Guid groupId, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        var result = await _timetable.GetPeriodsAsync(schoolId, groupId, cancellationToken);
        // A failed lookup maps to 404 here, while failed writes such as CreatePeriod map to 400.
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    /// <summary>Add a period into a group.</summary>
    [HttpPost("period-groups/{groupId:guid}/periods")]
    [HasPermission("timetable.manage")]
    public async Task<IActionResult> CreatePeriod(Guid schoolId, Guid groupId, SaveTimetablePeriodRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        var result = await _timetable.CreatePeriodAsync(schoolId, groupId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>Edits a period's details.</summary>
    [HttpPut("periods/{periodId:guid}")]
    [HasPermission("timetable.manage")]
    public async Task<IActionResult> UpdatePeriod(Guid schoolId, Guid periodId, SaveTimetablePeriodRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        // The period is addressed by its own id, with no group in the route; the route's school id
        // is the only other scope passed to the service.
        var result = await _timetable.UpdatePeriodAsync(schoolId, periodId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>Deletes a saved period.</summary>
    [HttpDelete("periods/{periodId:guid}")]
    [HasPermission("timetable.manage")]
    public async Task<IActionResult> DeletePeriod(Guid schoolId, Guid periodId, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        var result = await _timetable.DeletePeriodAsync(schoolId, periodId, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    // Class association, subject-teacher, weekly frequency, grid.

    /// <summary>Associate a class with one of its school's period groups.</summary>
    [HttpPut("classes/{classId:guid}/period-group")]
    [HasPermission("timetable.manage")]
    public async Task<IActionResult> SetClassPeriodGroup(Guid schoolId, Guid classId, SetClassPeriodGroupRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        var result = await _timetable.SetClassPeriodGroupAsync(schoolId, classId, request, cancellationToken);
        // Success returns 204 rather than the saved value, so a client must call
        // GetClassPeriodGroup to read the choice back.
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    /// <summary>A class's period group — null if none is picked yet.</summary>
    [HttpGet("classes/{classId:guid}/period-group")]
    [HasPermission("timetable.view")]
    public async Task<IActionResult> GetClassPeriodGroup(Guid schoolId, Guid classId, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        var result = await _timetable.GetClassPeriodGroupAsync(schoolId, classId, cancellationToken);
        // The id is wrapped in an object, so a class with no group yet still gets 200 with
        // periodGroupId set to null rather than a bare null body.
        return result.Succeeded ? Ok(new { periodGroupId = result.Data }) : NotFound(new { errors = result.Errors });
    }

    /// <summary>A class's subjects with each one's assigned teacher and weekly frequency.</summary>
    [HttpGet("classes/{classId:guid}/subjects")]
    [HasPermission("timetable.view")]
    public async Task<IActionResult> GetClassSubjectTeachers(Guid schoolId, Guid classId, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        // Each entry carries both the teacher and the weekly frequency, the two values that
        // SetTeacher and SetWeeklyFrequency change one class-subject at a time.
        var result = await _timetable.GetClassSubjectTeachersAsync(schoolId, classId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    /// <summary>Assign (or clear) the teacher for one class-subject.</summary>
    [HttpPut("subjects/{classSubjectId:guid}/teacher")]
    [HasPermission("timetable.manage")]
    public async Task<IActionResult> SetTeacher(Guid schoolId, Guid classSubjectId, SetClassSubjectTeacherRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        var result = await _timetable.SetTeacherAsync(schoolId, classSubjectId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>Set how many periods per week one class-subject has.</summary>
    [HttpPut("subjects/{classSubjectId:guid}/weekly-frequency")]
    [HasPermission("timetable.manage")]
    public async Task<IActionResult> SetWeeklyFrequency(Guid schoolId, Guid classSubjectId, SetClassSubjectWeeklyFrequencyRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        var result = await _timetable.SetWeeklyFrequencyAsync(schoolId, classSubjectId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>A class's saved grid for one term.</summary>
    [HttpGet("classes/{classId:guid}")]
    [HasPermission("timetable.view")]
    public async Task<IActionResult> GetGrid(Guid schoolId, Guid classId, [FromQuery] Guid termId, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        // The term comes from the query string rather than the route, so one route serves every
        // term of the class.
        var result = await _timetable.GetGridAsync(schoolId, classId, termId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    /// <summary>Save a class's grid.</summary>
    [HttpPut("classes/{classId:guid}")]
    [HasPermission("timetable.manage")]
    public async Task<IActionResult> SaveGrid(Guid schoolId, Guid classId, SaveTimetableGridRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        var result = await _timetable.SaveGridAsync(schoolId, classId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>Auto-generate this class's timetable.</summary>
    [HttpPost("classes/{classId:guid}/generate")]
    [HasPermission("timetable.manage")]
    public async Task<IActionResult> Generate(Guid schoolId, Guid classId, GenerateTimetableRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        // Generation, clash checks and copying are POSTs whose service failures are all reported
        // as 400, the same as the other writes.
        var result = await _timetable.GenerateAsync(schoolId, classId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>Check a proposed set of slots for clashes.</summary>
    [HttpPost("classes/{classId:guid}/clashes")]
    [HasPermission("timetable.manage")]
    public async Task<IActionResult> CheckClashes(Guid schoolId, Guid classId, CheckTimetableClashesRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        // The proposed slots travel in the request body, which is why this check is a POST even
        // though it is listed for clash checking rather than saving.
        var result = await _timetable.CheckClashesAsync(schoolId, classId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>Copy another class's saved grid into this class.</summary>
    [HttpPost("classes/{classId:guid}/copy")]
    [HasPermission("timetable.manage")]
    public async Task<IActionResult> CopyGrid(Guid schoolId, Guid classId, CopyTimetableGridRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        var result = await _timetable.CopyGridAsync(schoolId, classId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>PDF of this class's saved grid for one term. paperSize: "A4" or "A3"; omitted/unknown → A4.</summary>
    [HttpGet("classes/{classId:guid}/pdf")]
    [HasPermission("timetable.view")]
    public async Task<IActionResult> GetGridPdf(Guid schoolId, Guid classId, [FromQuery] Guid termId, [FromQuery] string? paperSize, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        // Only a case-insensitive match on the text A3 picks A3; null, empty or any other value
        // falls back to A4. For example, paperSize=a3 gives A3, while paperSize=A5 or no parameter
        // gives A4.
        var size = string.Equals(paperSize, nameof(TimetablePaperSize.A3), StringComparison.OrdinalIgnoreCase) ? TimetablePaperSize.A3 : TimetablePaperSize.A4;
        var result = await _timetable.GetGridPdfAsync(schoolId, classId, termId, size, cancellationToken);
        // On success the PDF bytes are returned as a file download with the service's file name
        // and the application/pdf type; a failure here is 400, unlike the 404 that GetGrid gives.
        return result.Succeeded ? File(result.Data!.Content, MediaTypeNames.Application.Pdf, result.Data.FileName) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>The calling teacher's own schedule for one term. Needs no timetable permission, only a signed-in user linked to a staff record.</summary>
    [HttpGet("my-schedule")]
    [Authorize]
    public async Task<IActionResult> GetMySchedule(Guid schoolId, [FromQuery] Guid termId, CancellationToken cancellationToken)
    {
        // The school access check still runs, even though this action asks for no timetable
        // permission.
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        // The user id comes from the name identifier claim; a missing claim or one that is not a
        // GUID ends the request with 403.
        if (!Guid.TryParse(User.FindFirstValue(ClaimTypes.NameIdentifier), out var userId)) return Forbid();
        // Filtering on both the user id and the route's school id means only a user row of this
        // school can yield a staff id; StaffId is nullable, so an unlinked user projects to null.
        var staffId = await _db.SchoolUsers
            .Where(u => u.Id == userId && u.SchoolId == schoolId)
            .Select(u => u.StaffId)
            .FirstOrDefaultAsync(cancellationToken);
        // Null covers two cases alike: no user row in this school, and a row with no StaffId; both
        // get the same 400 message.
        if (staffId is null) return BadRequest(new { errors = new[] { "Your account isn't linked to a staff record, so there's no schedule to show." } });

        // The staff id resolved from the caller's own account, never a value from the request,
        // decides whose schedule is returned.
        var result = await _timetable.GetMyScheduleAsync(schoolId, staffId.Value, termId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }
}
