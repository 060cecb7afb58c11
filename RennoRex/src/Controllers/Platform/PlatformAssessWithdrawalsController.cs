/*
 * Admin endpoints, gated by settings.manage, for listing withdrawals by optional status, sending a
 * withdrawal, and reviewing one with an action and note. Both write actions resolve the acting
 * admin the same way and pass that identity to the payment service. A failed result becomes 400,
 * carrying the first error as message and the full error list.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Assess;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/assess/withdrawals")]
[HasPlatformPermission("settings.manage")]
public class PlatformAssessWithdrawalsController : ControllerBase
{
    private readonly IAssessPaymentService _payments;

    public PlatformAssessWithdrawalsController(IAssessPaymentService payments)
    {
        _payments = payments;
    }

    [HttpGet]
    public async Task<IActionResult> List([FromQuery] string? status, CancellationToken cancellationToken)
    {
        var withdrawals = await _payments.WithdrawalsAsync(status, cancellationToken);
        return Ok(withdrawals);
    }

    [HttpPost("{id:guid}/send")]
    public async Task<IActionResult> Send(Guid id, CancellationToken cancellationToken)
    {
        // Email claim first, then identity name, then "Unknown", so the actor passed to
        // SendWithdrawalAsync is never null.
        var adminEmail = User.FindFirstValue(ClaimTypes.Email) ?? User.Identity?.Name ?? "Unknown";
        var result = await _payments.SendWithdrawalAsync(id, adminEmail, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { message = result.Errors.FirstOrDefault(), errors = result.Errors });
    }

    [HttpPost("{id:guid}/review")]
    public async Task<IActionResult> Review(Guid id, ReviewAssessWithdrawalRequest request, CancellationToken cancellationToken)
    {
        var adminEmail = User.FindFirstValue(ClaimTypes.Email) ?? User.Identity?.Name ?? "Unknown";
        // Action and note come from the request body unchanged. Which actions are valid is decided
        // by the service, and it reports rejections through the result's errors.
        var result = await _payments.ReviewWithdrawalAsync(id, request.Action, request.Note, adminEmail, cancellationToken);
        // Failure maps to 400 with no fallback message, so message is null when the error list is
        // empty.
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { message = result.Errors.FirstOrDefault(), errors = result.Errors });
    }
}
