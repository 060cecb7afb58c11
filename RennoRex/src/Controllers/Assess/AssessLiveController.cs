/*
 * Shows the live state of one sitting and offers two staff actions on a single attempt in it:
 * giving more time and ending the paper. Each call is scoped by the organisation from the base
 * controller plus the sittingId in the route. The class-level attribute gates reading on
 * assess.view, and the two actions add assess.grade. Each action is tagged for audit against the
 * attemptId route value. The live service does the work, and the controller only maps its results
 * to HTTP responses.
 */
using RennoRex.Filters;
using RennoRex.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Assess;
using RalleTo.Application.Common;

namespace RennoRex.Controllers.Assess;

/// <summary>The live-ops roster: who is on the paper, when each
/// clock stops, with the two staff controls — extend a candidate's time
/// and end their paper.</summary>
[Route("assess/sittings/{sittingId:guid}/live")]
[HasPermission("assess.view")]
public class AssessLiveController : AssessScopedControllerBase
{
    private readonly IAssessLiveService _live;

    public AssessLiveController(IAssessLiveService live)
    {
        _live = live;
    }

    [HttpGet]
    public async Task<IActionResult> Get(Guid sittingId, CancellationToken cancellationToken)
    {
        var result = await _live.LiveAsync(CurrentOrganizationId, sittingId, cancellationToken);
        // A null result maps to a bare 404 with no errors body, and any other result is returned
        // as it is.
        return result is null ? NotFound() : Ok(result);
    }

    [HttpPost("attempts/{attemptId:guid}/extend")]
    [HasPermission("assess.grade")]
    [AssessAudit("attempt.extended", "Gave a candidate more time.", "attempt", "attemptId")]
    public async Task<IActionResult> Extend(
        Guid sittingId, Guid attemptId, [FromBody] ExtendAttemptRequest request,
        CancellationToken cancellationToken)
    {
        var result = await _live.ExtendAsync(CurrentOrganizationId, sittingId, attemptId, request, cancellationToken);
        // The service's Data goes back wrapped as clockEndsAt, and any failure becomes a 400 with
        // its errors.
        return result.Succeeded
            ? Ok(new { clockEndsAt = result.Data })
            : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("attempts/{attemptId:guid}/submit")]
    [HasPermission("assess.grade")]
    [AssessAudit("attempt.ended-by-staff", "Ended a candidate's paper.", "attempt", "attemptId")]
    public async Task<IActionResult> Submit(
        Guid sittingId, Guid attemptId, CancellationToken cancellationToken)
    {
        var result = await _live.SubmitAsync(CurrentOrganizationId, sittingId, attemptId, cancellationToken);
        // Ending a paper returns 204 with no body on success, while a failure is a 400 listing the
        // service's errors.
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }
}
