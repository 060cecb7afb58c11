using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Assess;
using RennoRex.Filters;
using RennoRex.RateLimiting;

namespace RennoRex.Controllers.Assess;

/// <summary>
/// Anonymous Assess signup flow (start, verify, complete).
/// Anonymous because no user, org, or permission exists yet; the subject is the application
/// id, which is an unguessable capability (returned only to the caller who just started it)
/// and is rejected unless the application is still the exact <c>PendingVerification</c> state
/// with a started (unverified) email. The class is deliberately <em>not</em> gated by the
/// tenant's <c>FeatureAssess</c>: a tenant's first Assess request is the one that flips the
/// flag on, so the flow that enables the feature cannot be feature-gated.
/// </summary>
[ApiController]
[Route("assess/applications")]
[AllowAnonymous]
public class AssessApplicationsController : ControllerBase
{
    private readonly IAssessApplicationService _applications;

    public AssessApplicationsController(IAssessApplicationService applications)
    {
        _applications = applications;
    }

    [HttpPost]
    [AssessApplicationStartRateLimit]
    [VerifyTurnstile]
    public async Task<IActionResult> Start(StartAssessApplicationRequest request, CancellationToken cancellationToken)
    {
        var result = await _applications.StartAsync(request, cancellationToken);
        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { errors = result.Errors });
    }

    /// <summary>
    /// Live slug availability check for the apply form. Only expose this for the same embedded
    /// anonymous form because it is not feature-gated or organization-authorized.
    /// </summary>
    [HttpGet("check-slug")]
    [AssessApplicationCheckRateLimit]
    public async Task<IActionResult> CheckSlug([FromQuery] string? slug, CancellationToken cancellationToken)
    {
        // A missing query value is passed on as an empty string, so the service decides how an
        // empty slug fails rather than the binder rejecting the request.
        var available = await _applications.CheckSlugAsync(slug ?? string.Empty, cancellationToken);
        // CheckSlugAsync returns an error message or null; null means the slug is free, so the
        // same value drives both fields of the response.
        return Ok(new { available = available == null, error = available });
    }

    /// <summary>
    /// Early live email/phone uniqueness check. The signup Start remains authoritative.
    /// </summary>
    [HttpPost("check-contact")]
    [AssessApplicationCheckRateLimit]
    public async Task<IActionResult> CheckContact(CheckAssessContactRequest request, CancellationToken cancellationToken)
    {
        var error = await _applications.CheckContactAsync(request.Email, request.Phone, request.Country, cancellationToken);
        // The check always answers 200 with an availability flag, even when the contact is taken;
        // Start still repeats the uniqueness check.
        return Ok(new { available = error == null, error });
    }

    [HttpPost("{id:guid}/verify")]
    [AssessApplicationStepRateLimit]
    public async Task<IActionResult> Verify(Guid id, VerifyAssessApplicationRequest request, CancellationToken cancellationToken)
    {
        // Both the email code and the phone code are passed on; the service decides which ones
        // this application needs.
        var result = await _applications.VerifyAsync(id, request.Code, request.PhoneCode, cancellationToken);
        return result.Succeeded
            ? NoContent()
            : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{id:guid}/resend")]
    [AssessApplicationStepRateLimit]
    public async Task<IActionResult> Resend(Guid id, CancellationToken cancellationToken)
    {
        var outcome = await _applications.ResendAsync(id, cancellationToken);

        // A retry hint takes priority over the result: when present the response is 429 with the
        // seconds to wait, whatever Succeeded says.
        if (outcome.RetryAfterSeconds is { } seconds)
        {
            return StatusCode(StatusCodes.Status429TooManyRequests,
                new { errors = outcome.Result.Errors, retryAfterSeconds = seconds });
        }

        // Without a retry hint, success returns the service data and failure a 400 with the
        // errors.
        return outcome.Result.Succeeded
            ? Ok(outcome.Result.Data)
            : BadRequest(new { errors = outcome.Result.Errors });
    }

    [HttpPost("{id:guid}/complete")]
    [AssessApplicationStepRateLimit]
    public async Task<IActionResult> Complete(Guid id, CompleteAssessApplicationRequest request, CancellationToken cancellationToken)
    {
        var result = await _applications.CompleteAsync(id, request.PlanCode, cancellationToken);
        return result.Succeeded
            ? NoContent()
            : BadRequest(new { errors = result.Errors });
    }
}
