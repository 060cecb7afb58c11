/*
 * Takes a feedback submission and passes it to the testimonial service along with the organisation
 * and user ids from the base controller. A failure becomes a 400 carrying the service's errors.
 */
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Assess;

namespace RennoRex.Controllers.Assess;

/// <summary>Product feedback. The member is the current user; the
/// organisation comes from the token.</summary>
[Route("assess/feedback")]
public class AssessFeedbackController : AssessScopedControllerBase
{
    private readonly IAssessTestimonialService _testimonials;

    public AssessFeedbackController(IAssessTestimonialService testimonials)
    {
        _testimonials = testimonials;
    }

    [HttpPost]
    public async Task<IActionResult> Submit(
        [FromBody] SubmitAssessTestimonialRequest request, CancellationToken cancellationToken)
    {
        var result = await _testimonials.SubmitAsync(CurrentOrganizationId, CurrentUserId, request, cancellationToken);
        // Success returns a fixed thank-you message, not anything the service produced, and every
        // failure is a 400 whatever its cause.
        return result.Succeeded
            ? Ok(new { message = "Thank you. Your feedback was sent for review." })
            : BadRequest(new { errors = result.Errors });
    }
}
