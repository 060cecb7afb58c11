using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Assess;

namespace RennoRex.Controllers.Assess;

/// <summary>
/// What is new in Assess, and whether this user has seen it. Keyed to the user, it shows once
/// per user, everywhere.
/// </summary>
[Route("assess/whats-new")]
public class AssessWhatsNewController(IAssessWhatsNewService whatsNew) : AssessScopedControllerBase
{
   [HttpGet]
   public async Task<IActionResult> State(CancellationToken cancellationToken)
   {
      // State is keyed only to the user, not the organization, so it is shared across schools.
      var data = await whatsNew.StateAsync(CurrentUserId, cancellationToken);
      return Ok(data);
   }

   [HttpPost("seen")]
   public async Task<IActionResult> MarkSeen([FromBody] MarkFeaturesSeenRequest request, CancellationToken cancellationToken)
   {
      // Success returns 204. Failure returns 400 with errors.
      var result = await whatsNew.MarkSeenAsync(CurrentUserId, request, cancellationToken);
      return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
   }
}
