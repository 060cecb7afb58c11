/*
 * Looks up the account holder's name for a bank account or a mobile-money number by sending an
 * authenticated GET to Hubtel and reducing the reply to a HubtelVerificationResult. Each public
 * method only builds its URL and picks the name field, then hands off to the shared SendAsync,
 * which does the request, the parsing and all the failure mapping. Apart from the injected client
 * factory and logger, nothing is kept between calls. Failures come back as results with generic
 * messages instead of exceptions.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace EvvoRix.Payments;

/// <summary>
/// Verifies bank accounts and mobile-money numbers against Hubtel's verification
/// endpoints and returns the account holder's name.
/// </summary>
public sealed class HubtelVerificationService : IHubtelVerificationService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<HubtelVerificationService> _logger;

    public HubtelVerificationService(IHttpClientFactory httpClientFactory, ILogger<HubtelVerificationService> logger)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    public Task<HubtelVerificationResult> VerifyBankAccountAsync(
        HubtelCredentials credentials, string bankCode, string accountNumber,
        CancellationToken cancellationToken = default)
    {
        // The credentials' merchant account number fills the collection-account slot, and the bank
        // code and account number are escaped into path segments.
        var url = HubtelUrls.BuildBankVerificationUrl(credentials.MerchantAccountNumber, bankCode, accountNumber);
        return SendAsync<HubtelBankAccountVerificationData>(
            credentials,
            url,
            data => data?.Name,
            cancellationToken);
    }

    public Task<HubtelVerificationResult> VerifyMobileMoneyAsync(
        HubtelCredentials credentials, string channel, string customerMsisdn,
        CancellationToken cancellationToken = default)
    {
        // Channel and MSISDN go into an escaped query string after the path, whereas the bank
        // lookup puts its values in the path.
        var url = HubtelUrls.BuildMobileMoneyVerificationUrl(credentials.MerchantAccountNumber) +
            "?channel=" + Uri.EscapeDataString(channel) +
            "&customerMsisdn=" + Uri.EscapeDataString(customerMsisdn);
        return SendAsync<HubtelMobileMoneyVerificationData>(
            credentials,
            url,
            data => data?.Name,
            cancellationToken);
    }

    /// <summary>
    /// nameSelector is only called when the response code is 0000. It receives null when the
    /// envelope has no Data, and both selectors then return a null name.
    /// </summary>
    private async Task<HubtelVerificationResult> SendAsync<TData>(
        HubtelCredentials credentials, string url, Func<TData, string?> nameSelector, CancellationToken cancellationToken)
    {
        try
        {
            var client = _httpClientFactory.CreateClient("Hubtel");
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Authorization = new AuthenticationHeaderValue(
                "Basic", BuildAuthHeader(credentials.ApiKey, credentials.ApiSecret));
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var response = await client.SendAsync(request, cancellationToken);
            var body = await response.Content.ReadAsStringAsync(cancellationToken);

            if (string.IsNullOrWhiteSpace(body))
            {
                // Blank body. Log for diagnostics, but never return the raw body to the caller.
                _logger.LogError("Hubtel verification returned an empty response. HTTP {StatusCode}, URL {Url}", response.StatusCode, url);
                return new HubtelVerificationResult(false, null, "Payment provider error.");
            }

            HubtelVerificationEnvelope<TData>? envelope;
            try
            {
                // Case-insensitive matching lets the JSON keys bind to the envelope's properties
                // whatever their casing. A body of literal null gives a null envelope, which falls
                // through below as not valid.
                envelope = JsonSerializer.Deserialize<HubtelVerificationEnvelope<TData>>(body, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
            }
            catch (JsonException)
            {
                // Hubtel returned something that isn't in its envelope format. Log it; never
                // pass it through to the caller.
                _logger.LogError("Hubtel verification returned a non-JSON response: {Body}", body);
                return new HubtelVerificationResult(false, null, "Payment provider error.");
            }

            // 0000 = account found.
            var isValid = envelope?.ResponseCode == "0000";
            var accountName = isValid ? nameSelector(envelope!.Data!) : null;
            // Hubtel's own Message is used even on HTTP errors. With no Message, a 2xx status
            // leaves it null and any other status gets the generic text.
            var providerMessage = envelope?.Message ?? (response.IsSuccessStatusCode ? null : "Payment provider error.");

            // A success code without an account name is treated as a failed verification.
            if (isValid && string.IsNullOrWhiteSpace(accountName))
            {
                _logger.LogWarning("Hubtel verification reported success with no name. URL {Url}, body {Body}", url, body);
                return new HubtelVerificationResult(false, null, "Could not verify this account.");
            }

            // A code other than 0000 returns Success false with whatever message Hubtel sent; for
            // example, a 404 whose body has no Message gives (false, null, "Payment provider
            // error.").
            return new HubtelVerificationResult(isValid, accountName, providerMessage);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "HubtelVerificationService threw calling {Url}", url);
            // Never return ex.Message to the caller.
            return new HubtelVerificationResult(false, null, "Something went wrong.");
        }
    }

    /// <summary>
    /// The header value is base64 of key:secret in UTF-8: key k and secret s give "k:s", which
    /// encodes to azpz.
    /// </summary>
    private static string BuildAuthHeader(string apiKey, string apiSecret) =>
        Convert.ToBase64String(Encoding.UTF8.GetBytes($"{apiKey}:{apiSecret}"));
}
