/*
 * Serves the anonymous booking flow for clients. It covers an organisation's page and open slots,
 * a discount preview and booking creation. It also covers viewing, rescheduling and cancelling a
 * booking through the token in the route. Each action forwards to the booking service and turns
 * its SitOutcome into a response through Respond, so a failure keeps the service's status code and
 * errors list. Creation and cancellation also call the payment service, and in both cases only
 * after the booking service has succeeded.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Filters;
using RennoRex.RateLimiting;
using RalleTo.Application.Assess;

namespace RennoRex.Controllers.Assess;

/// <summary>
/// Client booking booth (/assess/book): AllowAnonymous + rate-limited — the org page,
/// offer-bounded slots, discount preview, and a Turnstile-gated booking.
/// </summary>
[ApiController]
[AllowAnonymous]
[Route("assess/book")]
public class AssessBookingsPublicController : ControllerBase
{
    private readonly IAssessBookingService _bookings;
    private readonly IAssessPaymentService _payments;

    public AssessBookingsPublicController(IAssessBookingService bookings, IAssessPaymentService payments)
    {
        _bookings = bookings;
        _payments = payments;
    }

    [HttpGet("public/{organisation}")]
    [AssessBookingReadRateLimit]
    public async Task<IActionResult> Page(string organisation, CancellationToken cancellationToken)
        => Respond(await _bookings.PageAsync(organisation, cancellationToken));

    /// <summary>
    /// Offer ids arrive as one comma-separated query value and are cut down by ParseIds before the
    /// service sees them; from and to are bound as dates from the query.
    /// </summary>
    [HttpGet("public/{organisation}/slots")]
    [AssessBookingReadRateLimit]
    public async Task<IActionResult> Slots(
        string organisation, [FromQuery] string offers, [FromQuery] DateOnly from,
        [FromQuery] DateOnly to, CancellationToken cancellationToken)
        => Respond(await _bookings.SlotsAsync(organisation, ParseIds(offers), from, to, cancellationToken));

    [HttpPost("public/{organisation}/discount")]
    [AssessBookingDiscountCheckRateLimit]
    public async Task<IActionResult> CheckDiscount(
        string organisation, DiscountCheckRequest request, CancellationToken cancellationToken)
        => Respond(await _bookings.PreviewDiscountAsync(organisation, request, cancellationToken));

    /// <summary>
    /// Creation uses the create rate limit and must also pass the Turnstile filter before the body
    /// runs.
    /// </summary>
    [HttpPost("public/{organisation}/book")]
    [AssessBookingCreateRateLimit, VerifyTurnstile]
    public async Task<IActionResult> Create(
        string organisation, CreateBookingRequest request, CancellationToken cancellationToken)
    {
        var created = await _bookings.CreateAsync(organisation, request, cancellationToken);

        // Paid terms: the pay step starts only after the booking is created.
        if (created.Ok && created.Data is { NeedsPayment: true } pending)
        {
            var payment = await _payments.StartBookingAsync(pending.BookingId, cancellationToken);
            // If the pay step fails, its own status and errors are returned instead of the booking
            // outcome.
            if (!payment.Ok)
                return StatusCode(payment.Status, new { errors = payment.Errors });

            // The reply copies the booking fields and adds the payment link and receipt token from
            // the payment service.
            return Ok(new CreatedBookingDto
            {
                BookingId = pending.BookingId,
                Status = pending.Status,
                NeedsPayment = true,
                PaymentUrl = payment.Data.PaymentUrl,
                ReceiptToken = payment.Data.ReceiptToken,
            });
        }

        // Failed creations and bookings that need no payment both end here.
        return Respond(created);
    }

    // The bearer token is the booking: no anonymous ids, no login.

    [HttpGet("booking/{token}")]
    [AssessBookingReadRateLimit]
    public async Task<IActionResult> Booking(string token, CancellationToken cancellationToken)
        => Respond(await _bookings.ByTokenAsync(token, cancellationToken));

    [HttpGet("booking/{token}/slots")]
    [AssessBookingReadRateLimit]
    public async Task<IActionResult> BookingSlots(
        string token, [FromQuery] DateOnly from, [FromQuery] DateOnly to,
        CancellationToken cancellationToken)
        => Respond(await _bookings.SlotsForBookingAsync(token, from, to, cancellationToken));

    /// <summary>
    /// Reschedule and cancel share the create rate limit, not the read limit.
    /// </summary>
    [HttpPost("booking/{token}/reschedule")]
    [AssessBookingCreateRateLimit]
    public async Task<IActionResult> Reschedule(
        string token, MoveBookingRequest request, CancellationToken cancellationToken)
        => Respond(await _bookings.RescheduleAsync(token, request.StartsAt, cancellationToken));

    [HttpPost("booking/{token}/cancel")]
    [AssessBookingCreateRateLimit]
    public async Task<IActionResult> Cancel(string token, CancellationToken cancellationToken)
    {
        var outcome = await _bookings.CancelByClientAsync(token, cancellationToken);
        if (!outcome.Ok)
            return Respond(outcome);

        // The seat is gone — refund the booking's payments when the cancel calls for it.
        if (outcome.Data.Refund)
            await _payments.RefundBookingPaymentsAsync(
                outcome.Data.OrganizationId, outcome.Data.BookingId, "Client", cancellationToken);

        // On success the reply is the booking read again by token, not the cancel outcome, so the
        // client sees its state after the cancel and any refund.
        return Respond(await _bookings.ByTokenAsync(token, cancellationToken));
    }

    /// <summary>
    /// Null reads as empty. Entries are trimmed, and unparseable ones and the empty Guid are
    /// dropped. Duplicates stay, and at most the first 10 valid ids are kept. For example, " x ,
    /// ,g1,g1" with g1 a valid Guid gives a list holding g1 twice.
    /// </summary>
    private static List<Guid> ParseIds(string? offers) => (offers ?? string.Empty)
        .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(s => Guid.TryParse(s, out var id) ? id : Guid.Empty)
        .Where(id => id != Guid.Empty)
        .Take(10)
        .ToList();

    /// <summary>
    /// Success returns 200 with the data; failure keeps the outcome's own status code and wraps its
    /// errors as { errors }.
    /// </summary>
    private IActionResult Respond<T>(SitOutcome<T> outcome)
        => outcome.Ok ? Ok(outcome.Data) : StatusCode(outcome.Status, new { errors = outcome.Errors });
}
