/*
 * Receives the WhatsApp Cloud API webhook anonymously. The GET handshake echoes Meta's challenge
 * when the verify token matches configuration; the POST reads the raw body, checks its
 * X-Hub-Signature-256 header through the WhatsApp service, and queues the body for a Hangfire job,
 * so the HTTP reply does not wait on message processing.
 */
using Hangfire;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using RennoRex.Jobs;
using EvvoRix.WhatsApp;

namespace RennoRex.Controllers.Public;

[ApiController]
[Route("webhooks/renvovex/whatsapp")]
[AllowAnonymous]
public class WhatsAppWebhookController : ControllerBase
{
    private readonly IWhatsAppService _whatsApp;
    private readonly IOptions<WhatsAppSettings> _settings;
    private readonly ILogger<WhatsAppWebhookController> _logger;

    public WhatsAppWebhookController(
        IWhatsAppService whatsApp,
        IOptions<WhatsAppSettings> settings,
        ILogger<WhatsAppWebhookController> logger)
    {
        _whatsApp = whatsApp;
        _settings = settings;
        _logger = logger;
    }

    /// <summary>
    /// Meta's one-time webhook verification — echoes the challenge token back.
    /// </summary>
    [HttpGet]
    public IActionResult Verify(
        [FromQuery(Name = "hub.mode")] string? mode,
        [FromQuery(Name = "hub.verify_token")] string? verifyToken,
        [FromQuery(Name = "hub.challenge")] string? challenge)
    {
        // An empty or missing verify token is rejected even when the configured token is also
        // empty, and the match is exact and case-sensitive.
        if (mode == "subscribe"
            && !string.IsNullOrEmpty(verifyToken)
            && verifyToken == _settings.Value.WebhookVerifyToken)
        {
            return Content(challenge ?? string.Empty, "text/plain");
        }

        _logger.LogWarning("WhatsApp webhook verification rejected (mode={Mode}).", mode);
        return Forbid();
    }

    /// <summary>
    /// Inbound message/status delivery. Verifies the signature, acknowledges Meta
    /// immediately, and processes the update in a background job.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Receive(CancellationToken cancellationToken)
    {
        // Buffering lets the body be read here and rewound to position 0, so anything reading the
        // stream later still sees the full payload.
        Request.EnableBuffering();
        string body;
        using (var reader = new StreamReader(Request.Body, System.Text.Encoding.UTF8, leaveOpen: true))
        {
            body = await reader.ReadToEndAsync(cancellationToken);
            Request.Body.Position = 0;
        }

        // The signature is checked over the exact string read above; a missing header becomes an
        // empty string handed to the verifier.
        var signature = Request.Headers["X-Hub-Signature-256"].ToString();
        if (!_whatsApp.VerifyWebhookSignature(body, signature))
        {
            _logger.LogWarning("WhatsApp webhook rejected: invalid signature.");
            return Unauthorized();
        }

        // Hangfire stores the body string as the job argument; the job gets a default token rather
        // than the request's, because the request ends as soon as 200 is returned.
        BackgroundJob.Enqueue<WhatsAppInboundMessageJob>(j => j.HandleAsync(body, default));
        return Ok();
    }
}
