/*
 * Serves a school's visitor log, forwarding each request to the visitor management service after
 * the school access check, which ends the request whenever it returns a result. The read turns
 * optional query filters into a VisitorLogQuery and returns 200 with whatever the service gives.
 * The three writes pass CurrentActor to the service and map failure to 400 with an errors body.
 */
using RennoRex.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Common;
using RalleTo.Application.VisitorManagement;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.School;

/// <summary>
/// School visitor log — pickups, visitor check-ins and check-outs. Reads
/// accept either gate permission (gate.view or gate.manage); writes need
/// gate.manage.
/// </summary>
[Route("school/{schoolId:guid}/visitor-log")]
public class VisitorLogController : SchoolScopedControllerBase
{
    private readonly IVisitorManagementService _visitors;

    public VisitorLogController(IVisitorManagementService visitors)
    {
        _visitors = visitors;
    }

    /// <summary>Paginated log; optional student/type/open-only/date filters.</summary>
    [HttpGet]
    [HasAnyPermission("gate.view", "gate.manage")]
    public async Task<IActionResult> GetLog(
        Guid schoolId,
        [FromQuery] Guid? studentId,
        [FromQuery] string? entryType,
        [FromQuery] bool onlyOpen = false,
        [FromQuery] DateOnly? date = null,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        CancellationToken cancellationToken = default)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        var query = new VisitorLogQuery
        {
            StudentId = studentId,
            EntryType = Enum.TryParse<VisitorEntryType>(entryType, ignoreCase: true, out var parsedType) ? parsedType : null,
            OnlyOpen = onlyOpen,
            Date = date,
            Page = page,
            PageSize = pageSize,
        };
        var result = await _visitors.GetLogAsync(schoolId, query, cancellationToken);
        return Ok(result);
    }

    /// <summary>Log a pickup. Form-encoded.</summary>
    [HttpPost("check-in-pickup")]
    [HasPermission("gate.manage")]
    public async Task<IActionResult> CheckInPickup(Guid schoolId, [FromForm] CheckInPickupRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        // The request is bound from form fields, so a JSON body will not bind. CurrentActor from
        // the base controller is passed to each write, while the read passes none.
        var result = await _visitors.CheckInPickupAsync(schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>Log a visitor check-in. Form-encoded.</summary>
    [HttpPost("check-in-visitor")]
    [HasPermission("gate.manage")]
    public async Task<IActionResult> CheckInVisitor(Guid schoolId, [FromForm] CheckInVisitorRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        var result = await _visitors.CheckInVisitorAsync(schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>Mark one log entry checked out.</summary>
    [HttpPost("{id:guid}/check-out")]
    [HasPermission("gate.manage")]
    public async Task<IActionResult> CheckOut(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        // The entry is found by the route id together with the school id, and a failed check-out
        // returns 400 rather than 404.
        var result = await _visitors.CheckOutAsync(schoolId, id, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }
}
