/*
 * Returns the exam candidate record for a student, once ParentAccessGuard has confirmed the
 * parent's access and supplied the student's school id.
 */
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Common;
using RalleTo.Application.ExamCandidates;
using RalleTo.Application.ParentApp;

namespace RennoRex.Controllers.ParentApp;

[Route("parentapp/{studentId:guid}/exam-candidate")]
public class ParentExamCandidatesController(IApplicationDbContext db, IExamCandidateService examCandidates) : ParentScopedControllerBase
{
    [HttpGet]
    public async Task<IActionResult> Get(Guid studentId, CancellationToken cancellationToken)
    {
        // A null school id means access failed, and it is reported as 404 rather than 403.
        var schoolId = await ParentAccessGuard.AuthorizeAsync(db, CurrentParentId, studentId, cancellationToken);
        if (schoolId is null) return NotFound(new { errors = new[] { "Student not found." } });

        var candidate = await examCandidates.GetForParentAsync(schoolId.Value, studentId, cancellationToken);

        // Whatever GetForParentAsync returns is sent with 200, and no result wrapper is checked
        // here.
        return Ok(candidate);
    }
}
