/*
 * Routes platform admin actions on Assess organizations to the organization service. These cover
 * listing, reading, onboarding, approval decisions, suspension, edits to details, plan, features
 * and AI settings, and deletion. Actions that record who acted pass the Reviewer identity taken
 * from the caller's claims. ToResult turns a bare result into 204 or 400, and data-returning
 * actions give 200 with the data or the same 400 body.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Assess;
using System.Security.Claims;

namespace RennoRex.Controllers.Platform;

/// <summary>
/// Platform-internal onboarding, approval and suspension of Assess organizations.
/// </summary>
[ApiController]
[Route("platform/assess/organizations")]
[HasPlatformPermission("settings.manage")]
public class PlatformAssessOrganizationsController : ControllerBase
{
    private readonly IAssessOrganizationService _organizations;

    public PlatformAssessOrganizationsController(IAssessOrganizationService organizations)
    {
        _organizations = organizations;
    }

    [HttpGet]
    public async Task<IActionResult> List([FromQuery] string? status, [FromQuery] string? search, CancellationToken cancellationToken)
    {
        var result = await _organizations.ListAsync(status, search, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    public async Task<IActionResult> Get(Guid id, CancellationToken cancellationToken)
    {
        var result = await _organizations.GetAsync(id, cancellationToken);
        // The service signals an unknown id with null, which becomes a bare 404.
        return result is null ? NotFound() : Ok(result);
    }

    /// <summary>Approve a self-registered application (pending_approval -> active).</summary>
    [HttpPost("{id:guid}/approve")]
    public async Task<IActionResult> Approve(Guid id, ReviewAssessOrganizationRequest request, CancellationToken cancellationToken)
    {
        // Approve hands over the whole request, whereas Reject, Suspend and Reactivate pass only
        // its Note.
        var result = await _organizations.ApproveAsync(id, request, Reviewer, cancellationToken);
        return ToResult(result);
    }

    /// <summary>
    /// Create an organization on the spot, onboarded directly by a platform admin.
    /// Distinct from approving, which decides a form someone else submitted.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Onboard(OnboardAssessOrganizationRequest request, CancellationToken cancellationToken)
    {
        // Unlike approval, onboarding returns the service's Data with 200 instead of 204 on
        // success.
        var result = await _organizations.OnboardAsync(request, Reviewer, cancellationToken);
        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { error = result.Errors.FirstOrDefault(), errors = result.Errors });
    }

    [HttpPost("{id:guid}/reject")]
    public async Task<IActionResult> Reject(Guid id, ReviewAssessOrganizationRequest request, CancellationToken cancellationToken)
    {
        var result = await _organizations.RejectAsync(id, request.Note, Reviewer, cancellationToken);
        return ToResult(result);
    }

    /// <summary>
    /// Remove an organization and everything under it.
    /// </summary>
    [HttpDelete("{id:guid}")]
    public async Task<IActionResult> Delete(Guid id, CancellationToken cancellationToken)
    {
        // No reviewer is passed for deletion, nor for the features, AI and plan updates below.
        var result = await _organizations.DeleteAsync(id, cancellationToken);
        return ToResult(result);
    }

    [HttpPut("{id:guid}/features")]
    public async Task<IActionResult> UpdateFeatures(Guid id, AssessFeatureOverridesDto request, CancellationToken cancellationToken)
    {
        var result = await _organizations.UpdateFeaturesAsync(id, request, cancellationToken);
        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { error = result.Errors.FirstOrDefault(), errors = result.Errors });
    }

    /// <summary>Toggle this organization's own AI access and override its model/key. Platform admins only.</summary>
    [HttpPut("{id:guid}/ai")]
    public async Task<IActionResult> UpdateAi(Guid id, UpdateAssessOrganizationAiRequest request, CancellationToken cancellationToken)
    {
        var result = await _organizations.UpdateAiAsync(id, request, cancellationToken);
        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { error = result.Errors.FirstOrDefault(), errors = result.Errors });
    }

    /// <summary>Edit an existing organization's details (any status).</summary>
    [HttpPut("{id:guid}")]
    public async Task<IActionResult> Update(Guid id, UpdateAssessOrganizationRequest request, CancellationToken cancellationToken)
    {
        // Of the data-returning updates, only this one passes the reviewer.
        var result = await _organizations.UpdateDetailsAsync(id, request, Reviewer, cancellationToken);
        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { error = result.Errors.FirstOrDefault(), errors = result.Errors });
    }

    [HttpPut("{id:guid}/plan")]
    public async Task<IActionResult> UpdatePlan(Guid id, UpdateAssessOrganizationPlanRequest request, CancellationToken cancellationToken)
    {
        var result = await _organizations.UpdatePlanAsync(id, request, cancellationToken);
        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { error = result.Errors.FirstOrDefault(), errors = result.Errors });
    }

    [HttpPost("{id:guid}/suspend")]
    public async Task<IActionResult> Suspend(Guid id, ReviewAssessOrganizationRequest request, CancellationToken cancellationToken)
    {
        // Suspend and Reactivate mirror Reject: they take the same request type, use only its
        // note, and return 204 on success.
        var result = await _organizations.SuspendAsync(id, request.Note, Reviewer, cancellationToken);
        return ToResult(result);
    }

    [HttpPost("{id:guid}/reactivate")]
    public async Task<IActionResult> Reactivate(Guid id, ReviewAssessOrganizationRequest request, CancellationToken cancellationToken)
    {
        var result = await _organizations.ReactivateAsync(id, request.Note, Reviewer, cancellationToken);
        return ToResult(result);
    }

    /// <summary>
    /// Tries the email claim first, then the identity name, then a literal placeholder, so the
    /// service always gets a non-null string.
    /// </summary>
    private string Reviewer => User.FindFirstValue(ClaimTypes.Email) ?? User.Identity?.Name ?? "Unknown";

    /// <summary>
    /// error holds the first message, or null when Errors is empty, alongside the full list, so
    /// clients can show one line or all of them.
    /// </summary>
    private IActionResult ToResult(RalleTo.Application.Common.Result result) =>
        result.Succeeded ? NoContent() : BadRequest(new { error = result.Errors.FirstOrDefault(), errors = result.Errors });
}
