/*
 * Returns the timetable of a student's current class for one term. It runs only after
 * ParentAccessGuard confirms the parent's link and supplies the school id. The class is looked up
 * from the student record, and a failed timetable result becomes 404 with its errors.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.ParentApp;
using RalleTo.Application.Timetables;

namespace RennoRex.Controllers.ParentApp;

[Route("parentapp/{studentId:guid}/timetable")]
public class ParentTimetableController(ITimetableService timetable, IApplicationDbContext db) : ParentScopedControllerBase
{
    [HttpGet]
    public async Task<IActionResult> Get(Guid studentId, [FromQuery] Guid termId, CancellationToken cancellationToken)
    {
        var schoolId = await ParentAccessGuard.AuthorizeAsync(db, CurrentParentId, studentId, cancellationToken);
        // Unlike the other parent endpoints, this 404 carries no error body.
        if (schoolId is null) return NotFound();

        // The class comes from the stored student record, not from the client, so the timetable
        // follows the class the student is in now.
        var currentClassId = await db.Students.Where(s => s.Id == studentId).Select(s => s.CurrentClassId)
            .FirstOrDefaultAsync(cancellationToken);

        // termId comes only from the query string and is passed straight to the service.
        var result = await timetable.GetClassTimetableAsync(schoolId.Value, currentClassId, termId, cancellationToken);
        if (!result.Succeeded)
            return NotFound(new { errors = result.Errors });

        return Ok(result.Data);
    }
}
