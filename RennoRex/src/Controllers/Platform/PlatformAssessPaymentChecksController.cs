/*
 * Lists payments held for review and accepts one by id. Acceptance passes the admin's identity to
 * the payment service and maps its result to 204, or to 400 with the errors.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Assess;
using System.Security.Claims;

namespace RennoRex.Controllers.Platform;

/// <summary>
/// Platform-internal review of payments that are sitting on hold — "accept" releases one.
/// </summary>
[ApiController]
[Route("platform/assess/payment-checks")]
[HasPlatformPermission("settings.manage")]
public class PlatformAssessPaymentChecksController : ControllerBase
{
    private readonly IAssessPaymentService _payments;

    public PlatformAssessPaymentChecksController(IAssessPaymentService payments)
    {
        _payments = payments;
    }

    /// <summary>Every payment currently on hold and awaiting review.</summary>
    [HttpGet]
    public async Task<IActionResult> List(CancellationToken cancellationToken)
    {
        var items = await _payments.PaymentChecksAsync(cancellationToken);
        return Ok(items);
    }

    [HttpPost("{paymentId:guid}/accept")]
    public async Task<IActionResult> Accept(Guid paymentId, CancellationToken cancellationToken)
    {
        // Uses the same fallback chain as the organizations controller: email claim, then identity
        // name, then the literal Unknown.
        var reviewer = User.FindFirstValue(ClaimTypes.Email) ?? User.Identity?.Name ?? "Unknown";
        var result = await _payments.AcceptHeldPaymentAsync(paymentId, reviewer, cancellationToken);
        // error carries the first message, or null if there is none, and errors carries the full
        // list.
        return result.Succeeded
            ? NoContent()
            : BadRequest(new { error = result.Errors.FirstOrDefault(), errors = result.Errors });
    }
}
