/*
 * Serves a parent's view of one student's attendance, either as a recent run of records or as a
 * single day. Each call passes the parent id along with the student id so the service can check
 * the link between them. Any failure becomes 404.
 */
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.ParentApp;

namespace RennoRex.Controllers.ParentApp;

[Route("parentapp/{studentId:guid}/attendance")]
public class ParentAttendanceController(IParentAttendanceService attendance) : ParentScopedControllerBase
{
    [HttpGet("recent")]
    public async Task<IActionResult> GetRecent(Guid studentId, [FromQuery] int count = 14, CancellationToken cancellationToken = default)
    {
        // count is 14 when the query omits it, and it is passed on unchanged with no bound applied
        // here.
        var result = await attendance.GetRecentAsync(CurrentParentId, studentId, count, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpGet("day")]
    public async Task<IActionResult> GetDay(Guid studentId, [FromQuery] DateOnly date, CancellationToken cancellationToken)
    {
        // date is bound from the query string as a DateOnly.
        var result = await attendance.GetDayAsync(CurrentParentId, studentId, date, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }
}
