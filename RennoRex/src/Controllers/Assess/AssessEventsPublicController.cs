using RennoRex.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RennoRex.RateLimiting;
using RalleTo.Application.Assess;

namespace RennoRex.Controllers.Assess;

/// <summary>Public gathering listing and registration — no login.
/// Register is Turnstile-gated; a paid ticket returns a Paystack handoff.</summary>
[ApiController]
[AllowAnonymous]
[Route("assess/events")]
public class AssessEventsPublicController : ControllerBase
{
    /// <summary>
    /// Registration, tickets and every door action are handled here. Payments are used only to
    /// start a paid ticket's checkout.
    /// </summary>
    private readonly IAssessEventService _events;
    private readonly IAssessPaymentService _payments;

    /// <summary>
    /// The events service is required for every endpoint. The payment service is required only for
    /// paid registration.
    /// </summary>
    public AssessEventsPublicController(
        IAssessEventService events, IAssessPaymentService payments)
    {
        _events = events;
        _payments = payments;
    }

    /// <summary>The event card for /e/{organisation}/{eventSlug}.</summary>
    [HttpGet("public/{organisation}/{eventSlug}")]
    public async Task<IActionResult> Info(
        string organisation, string eventSlug, CancellationToken cancellationToken)
        => Respond(await _events.PublicInfoAsync(organisation, eventSlug, cancellationToken));

    /// <summary>Register a guest for a ticketed gathering. A paid
    /// ticket reserves the spot and returns a Paystack handoff
    /// (`needsPayment` + `paymentUrl`).</summary>
    [HttpPost("public/{organisation}/{eventSlug}/register")]
    [AssessEventRegisterRateLimit]
    [VerifyTurnstile]
    public async Task<IActionResult> Register(
        string organisation, string eventSlug,
        RegisterForEventRequest request, CancellationToken cancellationToken)
    {
        var outcome = await _events.RegisterAsync(organisation, eventSlug, request, cancellationToken);
        // Only a successful registration that still owes money goes to the payment step. Free
        // tickets and failures fall through to Respond unchanged.
        if (outcome is { Ok: true, Data: { NeedsPayment: true } pending })
        {
            // The spot is already reserved by RegisterAsync before the handoff starts. If starting
            // the payment fails, the guest gets that status and its errors, not the registration
            // result.
            var pay = await _payments.StartEventTicketAsync(pending.RegistrationId, cancellationToken);
            if (!pay.Ok)
                return StatusCode(pay.Status, new { errors = pay.Errors });
            // This response replaces the service's own DTO. It carries the payment link and the
            // receipt token from the payment start, which the registration result did not have.
            return Ok(new RegisteredDto
            {
                Status = pending.Status,
                NeedsPayment = true,
                RegistrationId = pending.RegistrationId,
                PaymentUrl = pay.Data!.PaymentUrl,
                ReceiptToken = pay.Data.ReceiptToken
            });
        }
        // This covers free tickets, and any failed registration passed through with the service's
        // own status code.
        return Respond(outcome);
    }

    /// <summary>Look up a guest's ticket + event by token.</summary>
    [HttpGet("ticket/{token}")]
    [AssessEventDoorRateLimit]
    public async Task<IActionResult> Ticket(string token, CancellationToken cancellationToken)
        => Respond(await _events.TicketAsync(token, cancellationToken));

    /// <summary>Guest cancels their own ticket.</summary>
    [HttpPost("ticket/{token}/cancel")]
    [AssessEventRegisterRateLimit]
    public async Task<IActionResult> CancelTicket(string token, CancellationToken cancellationToken)
        => Respond(await _events.CancelTicketAsync(token, cancellationToken));

    /// <summary>Door gate: is this device approved for the door?</summary>
    [HttpGet("door/{doorToken}/gate")]
    [AssessEventDoorRateLimit]
    public async Task<IActionResult> DoorGate(string doorToken, CancellationToken cancellationToken)
        => Respond(await _events.DoorGateAsync(doorToken, cancellationToken));

    /// <summary>Door gate: re-send the gate-pass code.</summary>
    [HttpPost("door/{doorToken}/request-code")]
    [AssessEventDoorCodeRateLimit]
    public async Task<IActionResult> DoorRequestCode(string doorToken, CancellationToken cancellationToken)
        => Respond(await _events.RequestDoorCodeAsync(doorToken, cancellationToken));

    /// <summary>Door gate: verify the emailed code; issues the pass.</summary>
    [HttpPost("door/{doorToken}/verify-code")]
    [AssessEventDoorCodeRateLimit]
    public async Task<IActionResult> DoorVerifyCode(
        string doorToken, VerifyDoorCodeRequest request, CancellationToken cancellationToken)
        => Respond(await _events.VerifyDoorCodeAsync(doorToken, request?.Code ?? string.Empty, cancellationToken));

    /// <summary>Door panel: the live guest list. Pass-scoped.</summary>
    [HttpGet("door/{doorToken}")]
    [AssessEventDoorRateLimit]
    public async Task<IActionResult> DoorInfo(string doorToken, CancellationToken cancellationToken)
        => NoPass(doorToken) ?? Respond(await _events.DoorInfoAsync(doorToken, cancellationToken));

    /// <summary>Door panel: look up the guest holding this QR. Dry-run
    /// — does no check-in. Pass-scoped.</summary>
    [HttpPost("door/{doorToken}/scan")]
    [AssessEventDoorRateLimit]
    public async Task<IActionResult> DoorScan(
        string doorToken, DoorScanRequest request, CancellationToken cancellationToken)
        => NoPass(doorToken) ?? Respond(await _events.DoorScanAsync(doorToken, request.Code, cancellationToken));

    /// <summary>Door panel: manual guest search. Pass-scoped.</summary>
    [HttpGet("door/{doorToken}/search")]
    [AssessEventDoorRateLimit]
    public async Task<IActionResult> DoorSearch(
        string doorToken, [FromQuery] string? q, CancellationToken cancellationToken)
        => NoPass(doorToken) ?? Respond(await _events.DoorSearchAsync(doorToken, q, cancellationToken));

    /// <summary>Door panel: check a guest in. Pass-scoped.</summary>
    [HttpPost("door/{doorToken}/guests/{registrationId:guid}/admit")]
    [AssessEventDoorRateLimit]
    public async Task<IActionResult> DoorAdmit(
        string doorToken, Guid registrationId, AdmitRequest? request, CancellationToken cancellationToken)
        => NoPass(doorToken) ?? Respond(await _events.DoorAdmitAsync(doorToken, registrationId, request ?? new AdmitRequest(), cancellationToken));

    /// <summary>Door panel: undo a check-in. Attributed to the name
    /// given in `by`. Pass-scoped.</summary>
    [HttpPost("door/{doorToken}/guests/{registrationId:guid}/undo")]
    [AssessEventDoorRateLimit]
    public async Task<IActionResult> DoorUndo(
        string doorToken, Guid registrationId, [FromQuery] string? by, CancellationToken cancellationToken)
        => NoPass(doorToken) ?? Respond(await _events.DoorUndoAsync(doorToken, registrationId, by, cancellationToken));

    /// <summary>Door panel: register a walk-up in-app and check them in.
    /// Pass-scoped.</summary>
    [HttpPost("door/{doorToken}/walk-in")]
    [AssessEventDoorRateLimit]
    public async Task<IActionResult> DoorWalkIn(
        string doorToken, DoorWalkInRequest request, CancellationToken cancellationToken)
        => NoPass(doorToken) ?? Respond(await _events.DoorWalkInAsync(doorToken, request, cancellationToken));

    /// <summary>The pass check for every door endpoint.</summary>
    private IActionResult? NoPass(string doorToken)
        => _events.DoorPassValid(doorToken, Request.Headers["X-Door-Pass"].ToString())
            ? null
            : StatusCode(StatusCodes.Status403Forbidden, new
            {
                errors = new[] { "This device is not approved for the door. Enter the code the organiser was sent." }
            });

    /// <summary>
    /// A failure keeps the outcome's own status code, such as 404 or 409, instead of flattening it
    /// to 400. The errors are wrapped as { errors }.
    /// </summary>
    private IActionResult Respond<T>(SitOutcome<T> outcome)
        => outcome.Ok ? Ok(outcome.Data) : StatusCode(outcome.Status, new { errors = outcome.Errors });
}
