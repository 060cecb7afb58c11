/*
 * Lets holders of testimonials.manage page through testimonials and activate, reject or delete one
 * by id. Activate and reject pass an actor label taken from the Name claim, with a fixed phrase as
 * fallback, while delete passes no actor. Every failed service result is reported as 404 with the
 * service's errors, whatever caused it.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Common;
using RalleTo.Application.Testimonials;

namespace RennoRex.Controllers.Platform;

/// <summary>
/// The platform admin console's testimonial moderation (activate/reject/delete any
/// school's public testimonial).
/// </summary>
[ApiController]
[Route("platform/testimonials")]
[RennoRex.Authorization.HasPlatformPermission("testimonials.manage")]
public class PlatformTestimonialsController : ControllerBase
{
    private readonly ITestimonialService _testimonials;

    public PlatformTestimonialsController(ITestimonialService testimonials)
    {
        _testimonials = testimonials;
    }

    [HttpGet]
    public async Task<IActionResult> GetAll(
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        CancellationToken cancellationToken = default)
    {
        var result = await _testimonials.GetAllAsync(page, pageSize, cancellationToken);
        return Ok(result);
    }

    [HttpPost("{id:guid}/activate")]
    public async Task<IActionResult> Activate(Guid id, CancellationToken cancellationToken)
    {
        // The label is passed to the service as the acting admin. Unlike AdminName in the licences
        // controller, this code reads only the Name claim and never Email.
        var admin = User.FindFirstValue(System.Security.Claims.ClaimTypes.Name) ?? "A platform admin";
        var result = await _testimonials.ActivateAsync(id, admin, cancellationToken);
        return result.Succeeded
            ? Ok(result.Data)
            : NotFound(new { result.Errors });
    }

    [HttpPost("{id:guid}/reject")]
    public async Task<IActionResult> Reject(Guid id, CancellationToken cancellationToken)
    {
        var admin = User.FindFirstValue(System.Security.Claims.ClaimTypes.Name) ?? "A platform admin";
        var result = await _testimonials.RejectAsync(id, admin, cancellationToken);
        return result.Succeeded
            ? Ok(result.Data)
            : NotFound(new { result.Errors });
    }

    [HttpDelete("{id:guid}")]
    public async Task<IActionResult> Delete(Guid id, CancellationToken cancellationToken)
    {
        // Success gives 204 with no body, whereas activate and reject return the updated data.
        var result = await _testimonials.DeleteAsync(id, cancellationToken);
        return result.Succeeded
            ? NoContent()
            : NotFound(new { result.Errors });
    }
}
