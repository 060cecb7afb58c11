/*
 * Accepts a feedback submission for a school from the signed-in caller and passes the caller's id
 * and the body to the testimonial service. It answers with a fixed thank-you message on success or
 * with the service's errors on failure.
 */
using System.Security.Claims;
using System.Threading;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Common;
using RalleTo.Application.Testimonials;
using Microsoft.AspNetCore.Authorization;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/testimonials")]
public class TestimonialsController : SchoolScopedControllerBase
{
    private readonly ITestimonialService _testimonials;

    public TestimonialsController(ITestimonialService testimonials)
    {
        _testimonials = testimonials;
    }

    /// <summary>
    /// Records the caller's feedback.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Submit(Guid schoolId, [FromBody] SubmitTestimonialRequest request, CancellationToken cancellationToken)
    {
        var access = CheckSchoolAccess(schoolId);
        if (access != null) return access;

        // TryParse turns a missing or non-GUID NameIdentifier claim into 403 instead of an
        // exception; this runs only after the school access check passes.
        if (!Guid.TryParse(User.FindFirstValue(ClaimTypes.NameIdentifier), out var userId))
            return Forbid();

        var result = await _testimonials.SubmitAsync(schoolId, userId, request, cancellationToken);

        return result.Succeeded
            ? Ok(new { message = "Feedback submitted. Thank you!" })
            : BadRequest(new { errors = result.Errors });
    }
}
