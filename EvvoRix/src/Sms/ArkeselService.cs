/*
 * Sends SMS batches and reads the account's SMS balance over HTTP. Both calls go through the named
 * "Arkesel" client, created per call from the factory. Neither method throws for network, HTTP or
 * parsing failures: each logs a warning and reports failure as false or null, so callers must
 * check the return value.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace EvvoRix.Sms;

/// <summary>
/// Sends SMS messages through the Arkesel SMS API.
/// </summary>
public sealed class ArkeselService(
    IHttpClientFactory httpClientFactory,
    IOptions<ArkeselSettings> settings,
    ILogger<ArkeselService> logger) : ISmsService
{
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
    /// <summary>
    /// Read once here; Sender is the only setting this class uses.
    /// </summary>
    private readonly ArkeselSettings _settings = settings.Value;
    private readonly ILogger<ArkeselService> _logger = logger;

    public async Task<bool> SendSMSAsync(
        List<string> phone,
        string message,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var client = _httpClientFactory.CreateClient("Arkesel");
            var payload = new
            {
                sender = _settings.Sender,
                message,
                recipients = phone
            };

            // The path is relative, so it resolves against the named client's BaseAddress. The
            // anonymous object serializes to sender, message and recipients, and the whole phone
            // list goes out in one request.
            var response = await client.PostAsJsonAsync("sms/send", payload, cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("Arkesel SMS send failed with status {StatusCode}.", response.StatusCode);
            }

            // Only the status code decides success; the response body is never read.
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to send SMS to {Recipients}.", string.Join(", ", phone));
            return false;
        }
    }

    public async Task<int?> GetBalanceAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var client = _httpClientFactory.CreateClient("Arkesel");
            var response = await client.GetAsync("clients/balance-details", cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("Arkesel balance check failed with status {StatusCode}.", response.StatusCode);
                return null;
            }

            var json = await response.Content.ReadAsStringAsync(cancellationToken);
            using var doc = System.Text.Json.JsonDocument.Parse(json);

            // Both lookups must succeed, so a missing data or sms_balance property yields null. A
            // root that is not an object makes TryGetProperty throw, and the catch below also
            // turns that into null.
            if (doc.RootElement.TryGetProperty("data", out var data) &&
                data.TryGetProperty("sms_balance", out var balance))
            {
                // For example, sms_balance 150 returns 150, while "150" as a string returns null.
                // A fractional or out-of-range number makes GetInt32 throw and ends in the catch.
                return balance.ValueKind == System.Text.Json.JsonValueKind.Number
                    ? balance.GetInt32()
                    : null;
            }

            return null;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to check Arkesel SMS balance.");
            return null;
        }
    }
}
