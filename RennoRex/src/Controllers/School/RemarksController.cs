/*
 * Handles a school's remarks. It serves a paged class roster for one academic year, class and
 * term, and a bulk save. It also offers five workflow actions: submit, approve, unapprove, close
 * and return. All five take the same RemarkActionRequest along with the current actor. Every
 * action runs the school access check first and returns any denial unchanged. It then passes the
 * request to the remark service and turns a failed result into 400 with an errors array.
 * Successful results are wrapped in an object with one property named after the action, such as {
 * approved = ... }, so clients read a different key from each endpoint.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Remarks;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/remarks")]
public class RemarksController : SchoolScopedControllerBase
{
    private readonly IRemarkService _remarks;

    public RemarksController(IRemarkService remarks)
    {
        _remarks = remarks;
    }

    [HttpGet("roster")]
    [HasPermission("remarks.view")]
    public async Task<IActionResult> GetRoster(
        Guid schoolId,
        [FromQuery] Guid academicYearId,
        [FromQuery] Guid classRoomId,
        [FromQuery] Guid termId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 25,
        [FromQuery] string? search = null,
        CancellationToken cancellationToken = default)
    {
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;

        var result = await _remarks.GetRosterAsync(schoolId, new RemarkRosterQuery
        {
            AcademicYearId = academicYearId,
            ClassRoomId = classRoomId,
            TermId = termId,
            Page = page,
            PageSize = pageSize,
            Search = search
        }, cancellationToken);

        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPut]
    [HasPermission("remarks.add")]
    public async Task<IActionResult> Save(Guid schoolId, [FromBody] SaveRemarksRequest request, CancellationToken cancellationToken)
    {
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;

        var result = await _remarks.SaveRemarksAsync(schoolId, request, cancellationToken);
        // Saving needs only the add permission and passes no actor to the service, unlike the
        // workflow actions below.
        return result.Succeeded ? Ok(new { saved = result.Data }) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("submit")]
    [HasPermission("remarks.add")]
    public async Task<IActionResult> Submit(Guid schoolId, [FromBody] RemarkActionRequest request, CancellationToken cancellationToken)
    {
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;

        // Submitting uses the same add permission as saving. Approve, unapprove, close and return
        // all require remarks.approve instead.
        var result = await _remarks.SubmitAsync(schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(new { submitted = result.Data }) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("approve")]
    [HasPermission("remarks.approve")]
    public async Task<IActionResult> Approve(Guid schoolId, [FromBody] RemarkActionRequest request, CancellationToken cancellationToken)
    {
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;

        var result = await _remarks.ApproveAsync(schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(new { approved = result.Data }) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("unapprove")]
    [HasPermission("remarks.approve")]
    public async Task<IActionResult> Unapprove(Guid schoolId, [FromBody] RemarkActionRequest request, CancellationToken cancellationToken)
    {
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;

        var result = await _remarks.UnapproveAsync(schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(new { unapproved = result.Data }) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("close")]
    [HasPermission("remarks.approve")]
    public async Task<IActionResult> Close(Guid schoolId, [FromBody] RemarkActionRequest request, CancellationToken cancellationToken)
    {
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;

        var result = await _remarks.CloseAsync(schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(new { closed = result.Data }) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("return")]
    [HasPermission("remarks.approve")]
    public async Task<IActionResult> Return(Guid schoolId, [FromBody] RemarkActionRequest request, CancellationToken cancellationToken)
    {
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;

        var result = await _remarks.ReturnAsync(schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(new { returned = result.Data }) : BadRequest(new { errors = result.Errors });
    }
}
