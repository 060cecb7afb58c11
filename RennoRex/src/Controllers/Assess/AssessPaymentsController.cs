using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Filters;
using RennoRex.RateLimiting;
using RalleTo.Application.Assess;

namespace RennoRex.Controllers.Assess;

/// <summary>
/// Paying for a sitting. Anonymous like the rest of the sitting surface: the person paying has an attempt
/// token, the Hubtel return carries none, and anyone with a receipt token can check theirs. None live on the
/// organisation scope, because a student is not signed in as an organisation.
/// </summary>
[ApiController]
[AllowAnonymous]
[Route("assess")]
public class AssessPaymentsController : ControllerBase
{
    /// <summary>
    /// The attempt token travels in this header, not in the path or the body.
    /// </summary>
    private const string TokenHeader = "X-Attempt-Token";
    private readonly IAssessPaymentService _payments;

    public AssessPaymentsController(IAssessPaymentService payments)
    {
        _payments = payments;
    }

    [HttpPost("sit/s/{shortId}/pay")]
    [AssessPaymentStartRateLimit]
    [VerifyTurnstile]
    public async Task<IActionResult> StartShort(string shortId, AssessPayRequest request, CancellationToken cancellationToken)
    {
        // A sitting can be named either by its short id or by the organisation and sitting pair.
        // The unused parts of SitRef are null.
        var outcome = await _payments.StartUnlockAsync(new SitRef(null, null, shortId), request, cancellationToken);
        return this.Respond(outcome);
    }

    [HttpPost("sit/{organisation}/{sitting}/pay")]
    [AssessPaymentStartRateLimit]
    [VerifyTurnstile]
    public async Task<IActionResult> Start(string organisation, string sitting, AssessPayRequest request, CancellationToken cancellationToken)
    {
        // This is the long form of StartShort. Both lead into the same unlock payment.
        var outcome = await _payments.StartUnlockAsync(new SitRef(organisation, sitting, null), request, cancellationToken);
        return this.Respond(outcome);
    }

    [HttpPost("attempt/pay")]
    [AssessPaymentStartRateLimit]
    [VerifyTurnstile]
    public async Task<IActionResult> StartSubmit(AssessPayRequest request, CancellationToken cancellationToken)
    {
        // A missing header becomes an empty token. Whether that is refused is up to the service.
        var token = Request.Headers[TokenHeader].FirstOrDefault() ?? string.Empty;
        var outcome = await _payments.StartSubmitAsync(token, request, cancellationToken);
        return this.Respond(outcome);
    }

    /// Where Hubtel returns the payer afterwards. The token is read from the path.
    [HttpGet("pay/{receiptToken}")]
    public async Task<IActionResult> Receipt(string receiptToken, CancellationToken cancellationToken)
    {
        // The receipt token in the path is the only proof the payer has, because no one is signed
        // in here.
        var outcome = await _payments.ReceiptAsync(receiptToken, cancellationToken);
        return this.Respond(outcome);
    }

    /// Looks a receipt up with the reference it was paid under. Rate limited.
    [HttpPost("pay/find")]
    [AssessPaymentLookupRateLimit]
    public async Task<IActionResult> Find(AssessFindReceiptRequest request, CancellationToken cancellationToken)
    {
        // The lookup is by payment reference, and the rate limit above applies to it.
        var outcome = await _payments.FindReceiptAsync(request, cancellationToken);
        return this.Respond(outcome);
    }

    /// <summary>
    /// On failure the HTTP status comes from the outcome itself, so the service chooses between
    /// 400, 404, 409 and so on.
    /// </summary>
    private IActionResult Respond<T>(SitOutcome<T> outcome) =>
        outcome.Ok ? Ok(outcome.Data) : StatusCode(outcome.Status, new { errors = outcome.Errors });
}
