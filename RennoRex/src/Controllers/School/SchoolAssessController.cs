/*
 * Connects a school to Assess for the signed-in user. It offers a status check, a two-step link
 * (start, then verify with a code) and a handoff step whose result data is returned on success.
 * The user id comes from the NameIdentifier claim on every call. Linking and handoff are refused
 * with a fixed message while the session carries an impersonator claim. Only the two link steps
 * carry the rate-limit attribute.
 */
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Assess;
using RennoRex.RateLimiting;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/assess")]
public class SchoolAssessController : SchoolScopedControllerBase
{
    private readonly IAssessSchoolLinkService _link;
    private const string ImpersonationMessage =
        "Linking the school and opening Renvovex Assess are not available while impersonating a school user.";

    public SchoolAssessController(IAssessSchoolLinkService link) => _link = link;

    [HttpGet("status")]
    public async Task<IActionResult> Status(Guid schoolId, CancellationToken cancellationToken)
    {
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;
        var result = await _link.GetStatusAsync(schoolId, CurrentUserId, cancellationToken);
        return Ok(result);
    }

    [HttpPost("link/start")]
    [AssessSchoolLinkRateLimit]
    public async Task<IActionResult> StartLink(Guid schoolId, CancellationToken cancellationToken)
    {
        // The impersonation check runs before the access check, so an impersonating caller gets
        // this message even for a school the access check would deny.
        if (IsImpersonating) return BadRequest(new { errors = new[] { ImpersonationMessage } });
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;
        var result = await _link.StartAsync(schoolId, CurrentUserId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("link/verify")]
    [AssessSchoolLinkRateLimit]
    public async Task<IActionResult> VerifyLink(
        Guid schoolId, [FromBody] VerifyAssessSchoolLinkRequest request, CancellationToken cancellationToken)
    {
        if (IsImpersonating) return BadRequest(new { errors = new[] { ImpersonationMessage } });
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;
        var result = await _link.VerifyAsync(schoolId, CurrentUserId, request.Code, cancellationToken);
        // A verified link returns 204 with no body, whereas the start step returns the service's
        // data.
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("handoff")]
    public async Task<IActionResult> Handoff(Guid schoolId, CancellationToken cancellationToken)
    {
        if (IsImpersonating) return BadRequest(new { errors = new[] { ImpersonationMessage } });
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;
        var result = await _link.CreateHandoffAsync(schoolId, CurrentUserId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    // Used only to block link/handoff during impersonation — never used to derive the acting identity.
    private bool IsImpersonating =>
        User.HasClaim(c => c.Type == "impersonator");

    /// <summary>
    /// Throws if the NameIdentifier claim is missing (null dereference) or is not a GUID (format
    /// error), so every action relies on authentication putting a GUID user id in that claim.
    /// </summary>
    private Guid CurrentUserId =>
        Guid.Parse(User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)!.Value);
}
