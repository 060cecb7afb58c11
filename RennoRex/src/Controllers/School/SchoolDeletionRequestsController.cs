using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.SchoolDeletion;
using RennoRex.Authorization;
using RennoRex.Filters;
using System.Security.Claims;

namespace RennoRex.Controllers.School;

/// <summary>
/// School-scoped self-serve deletion. Starting a request doesn't delete
/// anything — it emails a 6-digit code to the requester and returns 204;
/// the frontend's code-entry screen then calls confirm, which is what
/// flips the school to PendingDeletion once the code matches.
///
/// All three endpoints are marked <see cref="SkipSetupCheckAttribute"/>
/// because this is an owner exit action, not a setup step — unlike every
/// other endpoint in this controller's family, a school still
/// mid-onboarding has to be able to ask for it. Everything else a school
/// needs for day-to-day work is untouched by that.
/// </summary>
[Route("school/{schoolId:guid}/deletion-requests")]
public class SchoolDeletionRequestsController : SchoolScopedControllerBase
{
    private readonly ISchoolDeletionService _deletion;
    private readonly ILogger<SchoolDeletionRequestsController> _logger;

    public SchoolDeletionRequestsController(
        ISchoolDeletionService deletion, ILogger<SchoolDeletionRequestsController> logger)
    {
        _deletion = deletion;
        _logger = logger;
    }

    // GET /school/{schoolId}/deletion-requests/current
    [HttpGet("current")]
    [SkipSetupCheck]
    [SkipSubscriptionCheck]
    [HasPermission("school.manage")]
    public async Task<IActionResult> GetCurrent(Guid schoolId, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        // Logs with the school id and rethrows; the response itself is not changed by this block.
        try
        {
            var dto = await _deletion.GetCurrentAsync(schoolId, cancellationToken);
            return Ok(dto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "GET deletion-requests/current failed for school {SchoolId}.", schoolId);
            throw;
        }
    }

    // POST /school/{schoolId}/deletion-requests/start
    [HttpPost("start")]
    [SkipSetupCheck]
    [SkipSubscriptionCheck]
    [HasPermission("school.manage")]
    public async Task<IActionResult> Start(Guid schoolId, CancellationToken cancellationToken)
    {
        // SkipSubscriptionCheck is on all three deletion endpoints, so an owner can still ask for
        // deletion when the subscription check would otherwise block the school.
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        // Only the school id is passed to start a request; the requester's identity is not read
        // here.
        var result = await _deletion.StartRequestAsync(schoolId, cancellationToken);
        // Start returns 204 with no body, so the code is never sent back to the client.
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    // POST /school/{schoolId}/deletion-requests/confirm
    [HttpPost("confirm")]
    [SkipSetupCheck]
    [SkipSubscriptionCheck]
    [HasPermission("school.manage")]
    public async Task<IActionResult> Confirm(
        Guid schoolId, ConfirmDeletionRequest request, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        // Confirm needs a profile id from the token; without a parseable NameIdentifier claim it
        // returns Forbid before the code is checked.
        if (!Guid.TryParse(User.FindFirstValue(ClaimTypes.NameIdentifier), out var profileId)) return Forbid();

        // The code is compared in the service; this action only reports success or the returned
        // errors.
        var result = await _deletion.ConfirmRequestAsync(schoolId, profileId, request.Code, cancellationToken);
        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { errors = result.Errors });
    }
}
