namespace EvvoRix.WhatsApp;

/// <summary>
/// The WhatsApp seam (Meta Cloud API today). Backend-only.
/// </summary>
public interface IWhatsAppService
{
    /// <summary>
    /// Sends a free-form text to one number (E.164). The caller checks the messaging window first;
    /// this does not.
    /// </summary>
    Task<bool> SendTextAsync(string toE164, string body, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends one approved message template with its body parameters.
    /// </summary>
    Task<bool> SendTemplateAsync(
        string toE164,
        string templateName,
        string languageCode,
        IReadOnlyList<string> bodyParameters,
        CancellationToken cancellationToken = default);

    /// <summary>Marks an inbound message as read.</summary>
    Task MarkAsReadAsync(string messageId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Verifies the X-Hub-Signature-256 header on a webhook POST: HMAC-SHA256 of the exact raw body
    /// with the app secret. Constant-time compare, fail closed on a mismatch.
    /// </summary>
    bool VerifyWebhookSignature(string rawBody, string signatureHeader);
}
