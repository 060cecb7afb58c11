/*
 * Serves an organisation's billing over HTTP: the base subscription, auto-renewal, AI usage packs,
 * extra seat packs and invoice history. Each action passes CurrentOrganizationId, along with
 * route, query or body values, to one of three injected services, then turns the outcome into a
 * status code. Results that report success return their data, or no content for auto-renew, and
 * failures return 400 with an errors array. The controller holds no state of its own beyond the
 * three services.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Filters;
using RalleTo.Application.Assess;

namespace RennoRex.Controllers.Assess;

/// <summary>
/// Only users in the Admin or Owner role reach these actions, and the class also carries
/// AllowWhenLocked.
/// </summary>
[Route("assess/billing")]
[Authorize(Roles = "Admin,Owner")]
[AllowWhenLocked]
public class AssessBillingController : AssessScopedControllerBase
{
    private readonly IAssessBillingService _billing;
    private readonly IAssessAiBillingService _aiBilling;
    private readonly IAssessSeatPackBillingService _seatPacks;

    public AssessBillingController(IAssessBillingService billing, IAssessAiBillingService aiBilling, IAssessSeatPackBillingService seatPacks)
    {
        _billing = billing;
        _aiBilling = aiBilling;
        _seatPacks = seatPacks;
    }

    // ── additional seat packs (add-ons) ─────────────────────────────────

    [HttpGet("seat-packs")]
    public async Task<IActionResult> SeatPacks(CancellationToken cancellationToken)
    {
        var billing = await _seatPacks.GetAsync(CurrentOrganizationId, cancellationToken);
        return Ok(billing);
    }

    [HttpPost("seat-packs/{packId:guid}/buy")]
    public async Task<IActionResult> BuySeatPack(Guid packId, CancellationToken cancellationToken)
    {
        var result = await _seatPacks.BuyAsync(CurrentOrganizationId, packId, cancellationToken);
        // Succeeded chooses the response: 200 with Data, or 400 with the errors under an "errors"
        // key.
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    // ── AI usage packs ──────────────────────────────────────────────────

    [HttpGet("ai")]
    public async Task<IActionResult> Ai(CancellationToken cancellationToken)
    {
        var billing = await _aiBilling.GetAsync(CurrentOrganizationId, cancellationToken);
        return Ok(billing);
    }

    [HttpPost("ai/packs/{packId:guid}/buy")]
    public async Task<IActionResult> BuyAiPack(Guid packId, CancellationToken cancellationToken)
    {
        var result = await _aiBilling.BuyAsync(CurrentOrganizationId, packId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>
    /// The page and pageSize defaults of 1 and 10 go to the service unchanged, because nothing here
    /// clamps them.
    /// </summary>
    [HttpGet("invoices")]
    public async Task<IActionResult> Invoices(
        [FromQuery] string? kind = null,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 10,
        CancellationToken cancellationToken = default)
    {
        // Only "ai", in any letter case, sets aiOnly. For example, "AI" gives true, while null,
        // empty or "seat" give false.
        var aiOnly = string.Equals(kind, "ai", StringComparison.OrdinalIgnoreCase);
        var history = await _billing.InvoicesAsync(CurrentOrganizationId, aiOnly, page, pageSize, cancellationToken);
        return Ok(history);
    }

    [HttpGet]
    public async Task<IActionResult> Get(CancellationToken cancellationToken)
    {
        var billing = await _billing.GetAsync(CurrentOrganizationId, cancellationToken);
        // GetAsync can return null, and that becomes 404 rather than an empty 200.
        return billing is null ? NotFound() : Ok(billing);
    }

    [HttpPut("auto-renew")]
    public async Task<IActionResult> SetAutoRenew(SetAssessAutoRenewRequest request, CancellationToken cancellationToken)
    {
        var result = await _billing.SetAutoRenewAsync(CurrentOrganizationId, request.Enabled, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("subscribe")]
    public async Task<IActionResult> Subscribe(SubscribeAssessPlanRequest request, CancellationToken cancellationToken)
    {
        // PlanCode and Cycle are passed through as sent, so checking them is left to
        // SubscribeAsync.
        var result = await _billing.SubscribeAsync(
            CurrentOrganizationId,
            request.PlanCode,
            request.Cycle,
            cancellationToken);

        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }
}
