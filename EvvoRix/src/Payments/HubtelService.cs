/*
 * Calls the Hubtel payment API over HTTP for two jobs: starting a hosted checkout, and looking up
 * a transaction's status by the caller's client reference. Both methods take the named "Hubtel"
 * client from the factory, send Basic auth built from the per-call credentials and ask for JSON.
 * Failures such as HTTP errors, empty or unparseable bodies and thrown exceptions become a failed
 * result or null instead of escaping. Checkout replies are read loosely through JsonElement
 * helpers that accept fields at the top level or under a "data" object, while status replies are
 * bound to typed records.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using EvvoRix.Payments;

namespace EvvoRix.Payments;

public sealed class HubtelService : IHubtelPaymentService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly Microsoft.Extensions.Options.IOptions<HubtelSettings> _settings;
    private readonly Microsoft.Extensions.Logging.ILogger<HubtelService> _logger;

    public HubtelService(
        IHttpClientFactory httpClientFactory,
        Microsoft.Extensions.Options.IOptions<HubtelSettings> settings,
        Microsoft.Extensions.Logging.ILogger<HubtelService> logger)
    {
        _httpClientFactory = httpClientFactory;
        _settings = settings;
        _logger = logger;
    }

    public async Task<PaymentInitializeResult> InitiateCheckoutAsync(
        HubtelCredentials credentials,
        HubtelCheckoutRequest request,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var client = _httpClientFactory.CreateClient("Hubtel");

            // The amount is rounded to two decimals in major units with the default banker's
            // rounding, so 12.345 becomes 12.34. The merchant account comes from the per-call
            // credentials, not from settings.
            var body = new Dictionary<string, object>
            {
                ["totalAmount"] = Math.Round(request.AmountMajor, 2),
                ["description"] = SanitizeDescription(request.Description),
                ["callbackUrl"] = request.CallbackUrl,
                ["returnUrl"] = request.ReturnUrl,
                ["merchantAccountNumber"] = credentials.MerchantAccountNumber,
                ["cancellationUrl"] = request.CancellationUrl,
                ["clientReference"] = request.ClientReference,
            };

            using var httpRequest = new HttpRequestMessage(HttpMethod.Post, _settings.Value.PaymentUrl)
            {
                Content = JsonContent.Create(body),
            };
            httpRequest.Headers.Authorization =
                new AuthenticationHeaderValue("Basic", BuildAuthHeader(credentials.ApiKey, credentials.ApiSecret));
            httpRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // A non-2xx status does not throw here; the body is read anyway so the provider's
            // error message can be returned and logged.
            var response = await client.SendAsync(httpRequest, cancellationToken);
            var responseBody = await response.Content.ReadAsStringAsync(cancellationToken);

            if (string.IsNullOrWhiteSpace(responseBody))
            {
                _logger.LogError(
                    "Hubtel returned an empty response initiating checkout. HTTP {StatusCode}", response.StatusCode);
                return new PaymentInitializeResult(false, "Payment provider error", null, null);
            }

            JsonElement root;
            try
            {
                // This only proves the body is valid JSON; an array or bare string still parses
                // and then simply yields no checkoutUrl below.
                root = JsonSerializer.Deserialize<JsonElement>(responseBody);
            }
            catch (JsonException)
            {
                _logger.LogError(
                    "Hubtel returned a non-JSON response initiating checkout: {Body}", responseBody);
                return new PaymentInitializeResult(false, "Payment provider error", null, null);
            }

            // When there is no "data" object the root itself is used, so the second lookups repeat
            // the first; a top-level checkoutUrl wins over a nested one.
            var data = TryGetObject(root, "data") ?? root;
            var checkoutUrl = TryGetString(root, "checkoutUrl") ?? TryGetString(data, "checkoutUrl");
            // Either condition fails the call: a 2xx reply without a checkoutUrl counts as an
            // error, and so does an error status that happens to carry one.
            if (!response.IsSuccessStatusCode || string.IsNullOrWhiteSpace(checkoutUrl))
            {
                // The first string found, in the order root "message", data "message", root
                // "responseMessage", becomes the failed result's message shown to the caller.
                var message = TryGetString(root, "message")
                              ?? TryGetString(data, "message")
                              ?? TryGetString(root, "responseMessage");
                _logger.LogError(
                    "Hubtel checkout initiate failed. HTTP {StatusCode}: {Message} - raw body: {Body}",
                    response.StatusCode, message ?? "(no message)", responseBody);
                return new PaymentInitializeResult(false, message ?? "Payment provider error", null, null);
            }

            // The reference echoed by the provider is preferred, and the caller's own reference is
            // the fallback, so the result still carries one when the reply omits it.
            var returnedReference = TryGetString(root, "clientReference")
                                    ?? TryGetString(data, "clientReference")
                                    ?? request.ClientReference;

            return new PaymentInitializeResult(
                true,
                "Payment initiated successfully",
                checkoutUrl,
                returnedReference);
        }
        catch (Exception ex)
        {
            // Any exception ends here, including network errors and cancellation through the
            // token, and becomes a generic failed result.
            _logger.LogError(ex, "HubtelService.InitiateCheckoutAsync threw");
            return new PaymentInitializeResult(false, "Something went wrong", null, null);
        }
    }

    /// <summary>
    /// Returns null for a non-2xx status, a blank body, a reply without data, or any exception, so
    /// callers cannot tell these cases apart from the return value.
    /// </summary>
    public async Task<HubtelStatusCheckData?> CheckTransactionStatusAsync(
        HubtelCredentials credentials,
        string clientReference,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var client = _httpClientFactory.CreateClient("Hubtel");
            // The reference is escaped so spaces or ampersands cannot break the query string; for
            // example, "order 1&2" becomes "order%201%262".
            var statusUrl = HubtelUrls.BuildStatusCheckUrl(credentials.MerchantAccountNumber)
                            + "?clientReference=" + Uri.EscapeDataString(clientReference);

            using var httpRequest = new HttpRequestMessage(HttpMethod.Get, statusUrl);
            httpRequest.Headers.Authorization =
                new AuthenticationHeaderValue("Basic", BuildAuthHeader(credentials.ApiKey, credentials.ApiSecret));
            httpRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var response = await client.SendAsync(httpRequest, cancellationToken);
            var responseBody = await response.Content.ReadAsStringAsync(cancellationToken);

            if (!response.IsSuccessStatusCode || string.IsNullOrWhiteSpace(responseBody))
            {
                _logger.LogWarning(
                    "Hubtel status check for reference {ClientReference} returned HTTP {StatusCode}: {Body}",
                    clientReference, response.StatusCode, responseBody);
                return null;
            }

            // Names bind case-insensitively, so "data" and "Data" both fill the record; malformed
            // JSON throws and is caught below.
            var payload = JsonSerializer.Deserialize<HubtelStatusCheckResponse>(
                responseBody,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            return payload?.Data;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "HubtelService.CheckTransactionStatusAsync threw for reference {ClientReference}", clientReference);
            return null;
        }
    }

    private static string? TryGetString(JsonElement element, string propertyName)
    {
        // Non-object elements yield null instead of throwing, which lets callers pass the root
        // whatever its shape. Matching ignores case, and a property with the right name but a
        // non-string value is passed over.
        if (element.ValueKind != JsonValueKind.Object) return null;
        foreach (var property in element.EnumerateObject())
        {
            if (string.Equals(property.Name, propertyName, StringComparison.OrdinalIgnoreCase)
                && property.Value.ValueKind == JsonValueKind.String)
            {
                return property.Value.GetString();
            }
        }
        return null;
    }

    private static JsonElement? TryGetObject(JsonElement element, string propertyName)
    {
        // Works like TryGetString but matches only object values, so a "data" that is an array or
        // null leaves the caller on its fallback.
        if (element.ValueKind != JsonValueKind.Object) return null;
        foreach (var property in element.EnumerateObject())
        {
            if (string.Equals(property.Name, propertyName, StringComparison.OrdinalIgnoreCase)
                && property.Value.ValueKind == JsonValueKind.Object)
            {
                return property.Value;
            }
        }
        return null;
    }

    /// <summary>
    /// The Basic credential is "key:secret" encoded as UTF-8 and then Base64; for example, key "a"
    /// and secret "b" give "YTpi".
    /// </summary>
    private static string BuildAuthHeader(string apiKey, string apiSecret) =>
        Convert.ToBase64String(Encoding.UTF8.GetBytes($"{apiKey}:{apiSecret}"));

    private static string SanitizeDescription(string description)
    {
        // Removes everything except ASCII letters, digits, whitespace, hyphen, period and comma,
        // then trims, so "Order #12 (x2)!" becomes "Order 12 x2". The cut to 100 characters
        // happens after trimming, so a cut text may end in whitespace.
        var cleaned = Regex.Replace(description, @"[^a-zA-Z0-9\s\-.,]", "").Trim();
        return cleaned.Length <= 100 ? cleaned : cleaned[..100];
    }
}
