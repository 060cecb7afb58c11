/*
 * Exposes HTTP endpoints under a school's subscription route to start a payment, read plan usage
 * and switch plan, each delegating to the injected payment service. Every action first runs the
 * base class's school access check and returns its result unchanged when it is non-null, so the
 * service is reached only after that check passes. Failed service results become 400, a missing
 * usage value becomes 404, and success becomes 200 with data or 204.
 */
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RennoRex.Filters;
using RalleTo.Application.Subscriptions;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/subscription")]
public class SubscriptionController : SchoolScopedControllerBase
{
    private readonly ISubscriptionPaymentService _payments;

    public SubscriptionController(ISubscriptionPaymentService payments)
    {
        _payments = payments;
    }

    /// <summary>
    /// Starts a payment for the school's subscription and returns the payment details.
    /// </summary>
    [HttpPost("pay")]
    [SkipSubscriptionCheck]
    [SkipSetupCheck]
    [HasPermission("subscription.manage")]
    public async Task<IActionResult> Pay(Guid schoolId, CancellationToken cancellationToken)
    {
        var access = CheckSchoolAccess(schoolId);
        if (access != null) return access;

        var result = await _payments.InitiatePaymentAsync(schoolId, cancellationToken);

        // Only the first error is returned, under message; with an empty error list FirstOrDefault
        // gives null, so message is null.
        if (!result.Succeeded)
            return BadRequest(new { message = result.Errors.FirstOrDefault() });

        return Ok(result.Data);
    }

    /// <summary>
    /// Current usage of the school's plan.
    /// </summary>
    [HttpGet("usage")]
    [HasPermission("school.manage")]
    public async Task<IActionResult> Usage(Guid schoolId, CancellationToken cancellationToken)
    {
        var access = CheckSchoolAccess(schoolId);
        if (access != null) return access;

        var usage = await _payments.GetPlanUsageAsync(schoolId, cancellationToken);

        // A null usage is answered as 404 with no body, and anything else as 200.
        return usage is null ? NotFound() : Ok(usage);
    }

    /// <summary>
    /// Switches the school to another subscription plan.
    /// </summary>
    [HttpPut("plan")]
    [HasPermission("subscription.manage")]
    public async Task<IActionResult> SwitchPlan(Guid schoolId, SwitchPlanRequest request, CancellationToken cancellationToken)
    {
        var access = CheckSchoolAccess(schoolId);
        if (access != null) return access;

        var result = await _payments.SwitchPlanAsync(schoolId, request.PlanId, cancellationToken);

        // Unlike Pay, this returns all errors as an errors array, and success has no body (204).
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }
}

public record SwitchPlanRequest
{
    public Guid PlanId { get; init; }
}
