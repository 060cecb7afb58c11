/*
 * Admin endpoints, gated by settings.manage, that list refunds and mark a payment's refund as
 * returned with a reference. Each change is recorded against the calling admin's identity.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Assess;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/assess/refunds")]
[HasPlatformPermission("settings.manage")]
public class PlatformAssessRefundsController : ControllerBase
{
    private readonly IAssessPaymentService _payments;

    public PlatformAssessRefundsController(IAssessPaymentService payments)
    {
        _payments = payments;
    }

    [HttpGet]
    public async Task<IActionResult> List([FromQuery] string? status, CancellationToken cancellationToken)
    {
        // The status query string goes to the service unchanged and is null when omitted. Any
        // filtering is done by the service.
        var refunds = await _payments.RefundsAsync(status, cancellationToken);
        return Ok(refunds);
    }

    [HttpPost("{paymentId:guid}/returned")]
    public async Task<IActionResult> Returned(Guid paymentId, ReturnAssessRefundRequest request, CancellationToken cancellationToken)
    {
        // Resolves the acting admin from the email claim, then the identity name, and finally the
        // literal "Unknown", so the service always gets a non-null actor.
        var adminEmail = User.FindFirstValue(ClaimTypes.Email) ?? User.Identity?.Name ?? "Unknown";
        var result = await _payments.MarkRefundReturnedAsync(paymentId, request.Reference, adminEmail, cancellationToken);
        // There is no fallback text here, so message is null when a failed result has an empty
        // error list.
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { message = result.Errors.FirstOrDefault(), errors = result.Errors });
    }
}
