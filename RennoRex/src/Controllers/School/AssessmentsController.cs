/*
 * Handles coursework scores for one school: a paged gradebook roster for a given academic year,
 * class, subject and term, bulk score saving, and the submit, approve, unapprove, close and return
 * actions on scores. Each action gates on CheckSchoolAccess and then calls IAssessmentService, and
 * the workflow actions also pass CurrentActor. Saving and submitting need assessments.add, while
 * approve, unapprove, close and return need assessments.approve. A successful write wraps Data in
 * an object with a single field named for the action, and any failure becomes 400 with the Errors.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Assessments;
using RalleTo.Application.AssessmentWeights;

namespace RennoRex.Controllers.School;

// ---------------------------------------------------------------------------
// SCHOOL SCOPE - coursework score capture and the gradebook roster

[Route("school/{schoolId:guid}/assessments")]
public class AssessmentsController : SchoolScopedControllerBase
{
    private readonly IAssessmentService _assessments;
    public AssessmentsController(IAssessmentService assessments) => _assessments = assessments;

    /// <summary>
    /// The four ids are bound from the query string. pageSize defaults to 25 here, unlike the 20
    /// used by the other paged endpoints in these controllers.
    /// </summary>
    [HttpGet("roster")]
    [HasPermission("assessments.view")]
    public async Task<IActionResult> GetRoster(Guid schoolId, [FromQuery] Guid academicYearId,
        [FromQuery] Guid classRoomId, [FromQuery] Guid subjectId, [FromQuery] Guid termId,
        [FromQuery] int page = 1, [FromQuery] int pageSize = 25, [FromQuery] string? search = null,
        CancellationToken cancellationToken = default)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;

        var query = new AssessmentRosterQuery
        {
            AcademicYearId = academicYearId,
            ClassRoomId = classRoomId,
            SubjectId = subjectId,
            TermId = termId,
            Page = page,
            PageSize = pageSize,
            Search = search
        };

        var result = await _assessments.GetRosterAsync(schoolId, query, cancellationToken);
        // Unlike the admissions and announcement lists, the roster checks Succeeded and returns
        // 400 with the errors when the service rejects the query.
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { result.Errors });
    }

    [HttpPut("scores")]
    [HasPermission("assessments.add")]
    public async Task<IActionResult> SaveScores(Guid schoolId, SaveScoresRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;

        var result = await _assessments.SaveScoresAsync(schoolId, request, cancellationToken);
        // Data is exposed under savedCount, so clients read it from that field rather than from a
        // bare value.
        return result.Succeeded ? Ok(new { savedCount = result.Data }) : BadRequest(new { result.Errors });
    }

    [HttpPost("submit")]
    [HasPermission("assessments.add")]
    public async Task<IActionResult> Submit(Guid schoolId, AssessmentActionRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;

        // All five workflow actions share AssessmentActionRequest and differ only in the service
        // method, the permission and the response field name. CurrentActor is passed along with
        // the request.
        var result = await _assessments.SubmitAsync(schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(new { updated = result.Data }) : BadRequest(new { result.Errors });
    }

    [HttpPost("approve")]
    [HasPermission("assessments.approve")]
    public async Task<IActionResult> Approve(Guid schoolId, AssessmentActionRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;

        var result = await _assessments.ApproveAsync(schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(new { approved = result.Data }) : BadRequest(new { result.Errors });
    }

    [HttpPost("unapprove")]
    [HasPermission("assessments.approve")]
    public async Task<IActionResult> Unapprove(Guid schoolId, AssessmentActionRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;

        // Unapprove uses the same approve permission as Approve, so any caller allowed to approve
        // can also reverse an approval.
        var result = await _assessments.UnapproveAsync(schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(new { unapproved = result.Data }) : BadRequest(new { result.Errors });
    }

    [HttpPost("close")]
    [HasPermission("assessments.approve")]
    public async Task<IActionResult> Close(Guid schoolId, AssessmentActionRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;

        var result = await _assessments.CloseAsync(schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(new { closed = result.Data }) : BadRequest(new { result.Errors });
    }

    [HttpPost("return")]
    [HasPermission("assessments.approve")]
    public async Task<IActionResult> Return(Guid schoolId, AssessmentActionRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;

        var result = await _assessments.ReturnAsync(schoolId, request, CurrentActor, cancellationToken);
        // Return also needs assessments.approve, and its Data goes out under the returned field.
        return result.Succeeded ? Ok(new { returned = result.Data }) : BadRequest(new { result.Errors });
    }

}
