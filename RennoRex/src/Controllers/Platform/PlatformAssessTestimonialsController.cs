/*
 * Moderation endpoints for testimonials, gated by testimonials.manage: a paged list, activate and
 * reject actions, and delete. Activate and Reject both go through SetStatus, which records the
 * acting admin's name. Every failed change is reported as 404 with the service's error array,
 * whatever the cause.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Assess;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/assess-testimonials")]
[HasPlatformPermission("testimonials.manage")]
public class PlatformAssessTestimonialsController : ControllerBase
{
    private readonly IAssessTestimonialService _testimonials;

    public PlatformAssessTestimonialsController(IAssessTestimonialService testimonials)
    {
        _testimonials = testimonials;
    }

    [HttpGet]
    public async Task<IActionResult> GetAll([FromQuery] int page = 1, [FromQuery] int pageSize = 20, CancellationToken cancellationToken = default)
    {
        // Defaults are page 1 and pageSize 20. Values are passed on without range checks, so zero
        // or negative numbers reach the service as given.
        var result = await _testimonials.GetAllAsync(page, pageSize, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Activate and Reject differ only in the status they pass to the shared SetStatus path.
    /// </summary>
    [HttpPost("{id:guid}/activate")]
    public Task<IActionResult> Activate(Guid id, CancellationToken cancellationToken) =>
        SetStatus(id, TestimonialStatus.Active, cancellationToken);

    [HttpPost("{id:guid}/reject")]
    public Task<IActionResult> Reject(Guid id, CancellationToken cancellationToken) =>
        SetStatus(id, TestimonialStatus.Rejected, cancellationToken);

    [HttpDelete("{id:guid}")]
    public async Task<IActionResult> Delete(Guid id, CancellationToken cancellationToken)
    {
        var result = await _testimonials.DeleteAsync(id, cancellationToken);
        // Any failure maps to 404, and message holds the whole error array rather than a single
        // string.
        return result.Succeeded ? NoContent() : NotFound(new { message = result.Errors });
    }

    private async Task<IActionResult> SetStatus(Guid id, TestimonialStatus status, CancellationToken cancellationToken)
    {
        // Uses the Name claim, not email as the payment controllers do, and falls back to "A
        // platform admin" when it is missing.
        var adminName = User.FindFirstValue(ClaimTypes.Name) ?? "A platform admin";
        var result = await _testimonials.SetStatusAsync(id, status, adminName, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { message = result.Errors });
    }
}
