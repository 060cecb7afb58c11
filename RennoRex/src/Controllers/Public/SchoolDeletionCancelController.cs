/*
 * Runs an anonymous two-step flow that cancels a school's pending deletion, with the school chosen
 * by the slug in the route. Start asks the deletion service to begin cancelling, and Confirm then
 * sends the code from the request body for the same slug; this controller keeps no state between
 * the two calls, so anything linking them lives in the service. Both answer 204 on success and 400
 * with the service's error list otherwise.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.SchoolDeletion;

namespace RennoRex.Controllers.Public;

[ApiController]
[AllowAnonymous]
[Route("public/{slug}/deletion-requests/cancel")]
public class SchoolDeletionCancelController : ControllerBase
{
    private readonly ISchoolDeletionService _deletion;

    public SchoolDeletionCancelController(ISchoolDeletionService deletion)
    {
        _deletion = deletion;
    }

    /// <summary>
    /// Public self-serve cancel step 1: start cancelling the school's pending deletion.
    /// </summary>
    [HttpPost("start")]
    public async Task<IActionResult> Start(string slug, CancellationToken cancellationToken)
    {
        var result = await _deletion.StartCancelAsync(slug, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });
        return NoContent();
    }

    /// <summary>
    /// Public self-serve cancel step 2: confirm the cancellation with the code.
    /// </summary>
    [HttpPost("confirm")]
    public async Task<IActionResult> Confirm(string slug, ConfirmDeletionRequest request, CancellationToken cancellationToken)
    {
        // Only the Code property of the body is used; the slug still comes from the route, not the
        // body.
        var result = await _deletion.ConfirmCancelAsync(slug, request.Code, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });
        return NoContent();
    }
}
