/*
 * Sends outbound WhatsApp text and template messages, marks inbound messages as read and checks
 * webhook signatures. The two send methods only build a SendMessageRequest and hand it to
 * PostMessageAsync. That method posts to {PhoneNumberId}/messages on the "WhatsApp" named client
 * and turns the status code into a bool. MarkAsReadAsync posts to the same endpoint, while
 * VerifyWebhookSignature makes no HTTP call and uses only AppSecret. All state is the settings
 * snapshot taken at construction.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace EvvoRix.WhatsApp;

/// <summary>
/// Sends WhatsApp replies through the Meta WhatsApp Cloud API (the Graph API messages
/// endpoint).
/// </summary>
public sealed class WhatsAppService(IHttpClientFactory httpClientFactory, IOptions<WhatsAppSettings> settings, ILogger<WhatsAppService> logger)
    : IWhatsAppService
{
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
    private readonly WhatsAppSettings _settings = settings.Value;
    private readonly ILogger<WhatsAppService> _logger = logger;

    public async Task<bool> SendTextAsync(string toE164, string body, CancellationToken cancellationToken = default)
    {
        // Text is set and Template left null; the serializer still writes "template": null,
        // because the default web options keep null properties.
        var payload = new SendMessageRequest
        {
            To = toE164,
            Type = "text",
            Text = new TextPayload { Body = body }
        };

        return await PostMessageAsync(payload, "text", toE164, cancellationToken);
    }

    public async Task<bool> SendTemplateAsync(
        string toE164,
        string templateName,
        string languageCode,
        IReadOnlyList<string> bodyParameters,
        CancellationToken cancellationToken = default)
    {
        var payload = new SendMessageRequest
        {
            To = toE164,
            Type = "template",
            Template = new TemplatePayload
            {
                Name = templateName,
                Language = new TemplateLanguage { Code = languageCode },
                Components = bodyParameters.Count == 0 ? null :
                [
                    new TemplateComponent
                    {
                        // Each string becomes one text parameter in list order. For example,
                        // ["order 42", "3pm"] gives a single body component whose parameters are
                        // order 42 then 3pm.
                        Type = "body",
                        Parameters = bodyParameters
                            .Select(p => new TemplateParameter { Text = p })
                            .ToList()
                    }
                ]
            }
        };

        return await PostMessageAsync(payload, "template", toE164, cancellationToken);
    }

    /// <summary>
    /// Validates the <c>X-Hub-Signature-256</c> header Meta attaches to every webhook
    /// delivery: an HMAC-SHA256 of the raw request body keyed with the Meta App Secret,
    /// prefixed with <c>sha256=</c>. Comparison is constant-time.
    /// </summary>
    public bool VerifyWebhookSignature(string rawBody, string signatureHeader)
    {
        if (string.IsNullOrWhiteSpace(signatureHeader) || string.IsNullOrEmpty(_settings.AppSecret))
        {
            return false;
        }

        const string prefix = "sha256=";
        // The prefix check ignores case, and a header without the prefix is treated as bare hex.
        var provided = signatureHeader.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
            ? signatureHeader[prefix.Length..]
            : signatureHeader;

        byte[] expectedBytes;
        try
        {
            // expectedBytes holds the bytes decoded from the header. Odd-length or non-hex input
            // throws FormatException and the signature is rejected.
            expectedBytes = Convert.FromHexString(provided);
        }
        catch (FormatException)
        {
            return false;
        }

        var keyBytes = Encoding.UTF8.GetBytes(_settings.AppSecret);
        // The HMAC is taken over the UTF-8 bytes of rawBody, so rawBody must be the body text
        // exactly as received; re-serialized or trimmed JSON produces a different hash.
        var dataBytes = Encoding.UTF8.GetBytes(rawBody);
        var actualBytes = HMACSHA256.HashData(keyBytes, dataBytes);

        // A decoded value of any length other than the 32-byte HMAC output fails here, because
        // FixedTimeEquals returns false on a length mismatch. For example, "sha256=ab" decodes to
        // one byte.
        return CryptographicOperations.FixedTimeEquals(expectedBytes, actualBytes);
    }

    public async Task MarkAsReadAsync(string messageId, CancellationToken cancellationToken = default)
    {
        try
        {
            var client = _httpClientFactory.CreateClient("WhatsApp");
            var payload = new MarkReadRequest { MessageId = messageId };

            // The response is not examined; only thrown exceptions are logged, and none reach the
            // caller.
            await client.PostAsJsonAsync($"{_settings.PhoneNumberId}/messages", payload, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to mark WhatsApp message {MessageId} as read.", messageId);
        }
    }

    /// <summary>
    /// kind and toE164 are used only in log messages; the payload alone decides what is sent.
    /// </summary>
    private async Task<bool> PostMessageAsync(
        SendMessageRequest payload,
        string kind,
        string toE164,
        CancellationToken cancellationToken)
    {
        try
        {
            var client = _httpClientFactory.CreateClient("WhatsApp");
            var response = await client.PostAsJsonAsync(
                $"{_settings.PhoneNumberId}/messages",
                payload,
                cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                // The error body is read only for logging; if this read throws, the catch below
                // returns false.
                var error = await response.Content.ReadAsStringAsync(cancellationToken);
                _logger.LogWarning("WhatsApp {Kind} send to {To} failed with status {StatusCode}: {Error}",
                    kind, toE164, response.StatusCode, error);
            }

            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to send WhatsApp {Kind} to {To}.", kind, toE164);
            return false;
        }
    }

    private sealed class SendMessageRequest
    {
        [JsonPropertyName("messaging_product")]
        public string MessagingProduct { get; } = "whatsapp";

        [JsonPropertyName("to")]
        public required string To { get; set; }

        [JsonPropertyName("type")]
        public required string Type { get; set; }

        [JsonPropertyName("text")]
        public TextPayload? Text { get; set; }

        [JsonPropertyName("template")]
        public TemplatePayload? Template { get; set; }
    }

    private sealed class TextPayload
    {
        [JsonPropertyName("body")]
        public required string Body { get; set; }
    }

    private sealed class TemplatePayload
    {
        [JsonPropertyName("name")]
        public required string Name { get; set; }

        [JsonPropertyName("language")]
        public required TemplateLanguage Language { get; set; }

        [JsonPropertyName("components")]
        public List<TemplateComponent>? Components { get; set; }
    }

    private sealed class TemplateLanguage
    {
        [JsonPropertyName("code")]
        public required string Code { get; set; }
    }

    private sealed class TemplateComponent
    {
        [JsonPropertyName("type")]
        public required string Type { get; set; }

        [JsonPropertyName("parameters")]
        public required List<TemplateParameter> Parameters { get; set; }
    }

    private sealed class TemplateParameter
    {
        [JsonPropertyName("type")]
        public string Type { get; } = "text";

        [JsonPropertyName("text")]
        public required string Text { get; set; }
    }

    private sealed class MarkReadRequest
    {
        [JsonPropertyName("messaging_product")]
        public string MessagingProduct { get; } = "whatsapp";

        /// <summary>
        /// Together with MessagingProduct, this forms the fixed part of the read request; only
        /// MessageId varies.
        /// </summary>
        [JsonPropertyName("status")]
        public string Status { get; } = "read";

        [JsonPropertyName("message_id")]
        public required string MessageId { get; set; }
    }
}
