/*
 * Receives payment-provider callbacks, confirms that each came from the provider, and hands the
 * raw body to a Hangfire background job for processing. The Paystack route checks a signature
 * computed over the request body, so it buffers and rewinds the stream before reading it. The four
 * Hubtel routes share RejectIfNotHubtel, which compares the connection's remote address with a
 * comma-separated allow-list from HubtelSettings. Every route returns 200 once the job is queued,
 * so the processing outcome is never reported back to the caller.
 */
#nullable enable
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Jobs;
using EvvoRix.Payments;
using System.IO;
using System.Net;
using System.Text;
using Hangfire;

namespace RennoRex.Controllers.Public;

// Public, unauthenticated entry-point for provider callbacks. Authenticity is proven via per-provider mechanisms (signature for Paystack, source-IP check for Hubtel), never via the user JWT. The cheap authenticity check runs synchronously; processing is enqueued as a background job.
[ApiController]
[Route("webhooks")]
[AllowAnonymous]
public class PaymentsWebhookController : ControllerBase
{
    /// <summary>
    /// Used only to check the x-paystack-signature header against the raw body.
    /// </summary>
    private readonly PaystackService _paystack;
    /// <summary>
    /// Read through .Value on every Hubtel request; HubtelIp holds the comma-separated allow-list
    /// of source addresses.
    /// </summary>
    private readonly Microsoft.Extensions.Options.IOptions<HubtelSettings> _hubtelSettings;
    private readonly Microsoft.Extensions.Logging.ILogger<PaymentsWebhookController> _logger;

    public PaymentsWebhookController(PaystackService paystack, Microsoft.Extensions.Options.IOptions<HubtelSettings> hubtelSettings, Microsoft.Extensions.Logging.ILogger<PaymentsWebhookController> logger)
    {
        _paystack = paystack;
        _hubtelSettings = hubtelSettings;
        _logger = logger;
    }

    [HttpPost("paystack")]
    public async Task<IActionResult> Paystack(CancellationToken cancellationToken)
    {
        // Buffer the body so the raw payload can be verified and the stream rewound for later readers.
        Request.EnableBuffering();
        string body;
        // leaveOpen: true keeps Request.Body usable after the reader is disposed, so the rewind
        // below still works; bufferSize -1 selects the default buffer size.
        using (var reader = new StreamReader(Request.Body, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, bufferSize: -1, leaveOpen: true))
        {
            body = await reader.ReadToEndAsync(cancellationToken);
            Request.Body.Position = 0;
        }

        // A missing header becomes an empty string, which is passed to VerifySignature unchanged.
        var signature = Request.Headers["x-paystack-signature"].ToString();
        // The body string is checked exactly as read and must not be altered before this call.
        if (!_paystack.VerifySignature(body, signature))
        {
            _logger.LogWarning("Paystack webhook rejected: invalid signature.");
            return Unauthorized();
        }

        // The body is captured as a job argument. CancellationToken.None is passed because the
        // request's token ends with this request, while the job runs later.
        BackgroundJob.Enqueue<PaystackWebhookJob>(j => j.HandleAsync(body, CancellationToken.None));
        return Ok();
    }

    [HttpPost("hubtel")]
    public async Task<IActionResult> Hubtel(CancellationToken cancellationToken)
    {
        // The pattern binds only a non-null result, so a null return from RejectIfNotHubtel lets
        // the request through.
        if (RejectIfNotHubtel("Hubtel") is { } rejection)
        {
            return rejection;
        }

        // No buffering is needed here because the body is read once and not verified.
        using var reader = new StreamReader(Request.Body, Encoding.UTF8);
        var body = await reader.ReadToEndAsync(cancellationToken);
        BackgroundJob.Enqueue<HubtelWebhookJob>(j => j.HandleAsync(body, CancellationToken.None));
        return Ok();
    }

    [HttpPost("hubtel-invoice")]
    public async Task<IActionResult> HubtelInvoice(CancellationToken cancellationToken)
    {
        if (RejectIfNotHubtel("Hubtel invoice") is { } rejection)
        {
            return rejection;
        }

        using var reader = new StreamReader(Request.Body, Encoding.UTF8);
        var body = await reader.ReadToEndAsync(cancellationToken);
        BackgroundJob.Enqueue<HubtelInvoiceWebhookJob>(j => j.HandleAsync(body, CancellationToken.None));
        return Ok();
    }

    [HttpPost("hubtel-send-money")]
    public async Task<IActionResult> HubtelSendMoney(CancellationToken cancellationToken)
    {
        if (RejectIfNotHubtel("Hubtel send-money") is { } rejection)
        {
            return rejection;
        }

        using var reader = new StreamReader(Request.Body, Encoding.UTF8);
        var body = await reader.ReadToEndAsync(cancellationToken);
        BackgroundJob.Enqueue<HubtelSendMoneyWebhookJob>(j => j.HandleAsync(body, CancellationToken.None));
        return Ok();
    }

    [HttpPost("hubtel-transfer")]
    public async Task<IActionResult> HubtelTransfer(CancellationToken cancellationToken)
    {
        if (RejectIfNotHubtel("Hubtel transfer") is { } rejection)
        {
            return rejection;
        }

        using var reader = new StreamReader(Request.Body, Encoding.UTF8);
        var body = await reader.ReadToEndAsync(cancellationToken);
        BackgroundJob.Enqueue<HubtelTransferWebhookJob>(j => j.HandleAsync(body, CancellationToken.None));
        return Ok();
    }

    // Hubtel webhook authenticity is established by the caller's source IP alone.
    private IActionResult? RejectIfNotHubtel(string label)
    {
        var expectedIps = _hubtelSettings.Value.HubtelIp;
        // An empty or whitespace setting rejects every caller with 403 instead of accepting
        // requests unchecked.
        if (string.IsNullOrWhiteSpace(expectedIps))
        {
            _logger.LogError("{Label} webhook rejected: HubtelSettings:HubtelIp is not configured, so the caller's source cannot be verified.", label);
            return StatusCode(StatusCodes.Status403Forbidden);
        }

        // This is the direct peer's address; behind a proxy it is the proxy's address unless
        // forwarded headers were applied earlier in the pipeline.
        var remoteIp = HttpContext.Connection.RemoteIpAddress;
        if (!IsAllowedIp(remoteIp, expectedIps))
        {
            _logger.LogWarning("{Label} webhook rejected: unexpected source IP {RemoteIp}.", label, remoteIp);
            return StatusCode(StatusCodes.Status403Forbidden);
        }

        return null;
    }

    private static bool IsAllowedIp(IPAddress? remoteIp, string expectedIps)
    {
        // With no known remote address, the request can't be matched, so it is refused.
        if (remoteIp is null)
        {
            return false;
        }

        var normalized = remoteIp.IsIPv4MappedToIPv6 ? remoteIp.MapToIPv4() : remoteIp;
        return expectedIps
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Any(candidate => IPAddress.TryParse(candidate, out var allowed) && normalized.Equals(allowed));
    }
}
