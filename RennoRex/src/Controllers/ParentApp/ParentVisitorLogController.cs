/*
 * Returns the most recent visitor log entries for a student to the signed-in parent. This happens
 * only after ParentAccessGuard confirms the parent's link and supplies the school id.
 */
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Common;
using RalleTo.Application.VisitorManagement;

namespace RennoRex.Controllers.ParentApp;

[Route("parentapp/{studentId:guid}/visitor-log")]
public class ParentVisitorLogController(IApplicationDbContext db, IVisitorManagementService visitors) : ParentScopedControllerBase
{
    [HttpGet]
    public async Task<IActionResult> GetRecent(
        Guid studentId,
        [FromQuery] int count = 10,
        CancellationToken cancellationToken = default)
    {
        // The guard is written with its full namespace because the ParentApp namespace is not
        // imported in this file.
        var schoolId = await RalleTo.Application.ParentApp.ParentAccessGuard.AuthorizeAsync(
            db, CurrentParentId, studentId, cancellationToken);
        if (schoolId is null) return NotFound(new { errors = new[] { "Student not found." } });

        // count defaults to 10 and is passed through without a bound.
        var entries = await visitors.GetParentVisitorLogAsync(schoolId.Value, studentId, count, cancellationToken);
        return Ok(entries);
    }
}
