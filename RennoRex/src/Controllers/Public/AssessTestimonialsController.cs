/*
 * Pages public assessment testimonials for anonymous callers and returns the testimonial service's
 * result as 200.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Assess;

namespace RennoRex.Controllers.Public;

[ApiController]
[Route("public/assess-testimonials")]
[AllowAnonymous]
public class AssessTestimonialsController : ControllerBase
{
    private readonly IAssessTestimonialService _testimonials;

    public AssessTestimonialsController(IAssessTestimonialService testimonials)
    {
        _testimonials = testimonials;
    }

    [HttpGet]
    public async Task<IActionResult> Get(
        [FromQuery] int skip = 0,
        [FromQuery] int take = 12,
        CancellationToken cancellationToken = default)
    {
        // Omitted values default to skip 0 and take 12, and they reach the service without range
        // checks here.
        var result = await _testimonials.GetPublicAsync(skip, take, cancellationToken);
        return Ok(result);
    }
}
