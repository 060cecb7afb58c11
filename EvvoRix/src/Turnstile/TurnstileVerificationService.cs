/*
 * Decides whether a request passes the Turnstile human check. It passes either when a header
 * matches the configured bypass secret or when the siteverify endpoint of the "Turnstile" named
 * client accepts the client token. VerifyAsync calls IsBypassSecret first, so the bypass needs no
 * token, and every failure path, including exceptions, returns false.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace EvvoRix.Turnstile;

public sealed class TurnstileVerificationService(
    IHttpClientFactory httpClientFactory,
    IOptions<TurnstileSettings> settings,
    ILogger<TurnstileVerificationService> logger) : ITurnstileVerificationService
{
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
    private readonly TurnstileSettings _settings = settings.Value;
    private readonly ILogger<TurnstileVerificationService> _logger = logger;

    public bool IsBypassSecret(string? bypassHeader)
    {
        // An empty or unset configured secret disables the bypass whatever header arrives.
        if (string.IsNullOrEmpty(_settings.BypassSecret) || string.IsNullOrEmpty(bypassHeader))
        {
            return false;
        }

        var providedBytes = Encoding.UTF8.GetBytes(bypassHeader);
        var expectedBytes = Encoding.UTF8.GetBytes(_settings.BypassSecret);

        // FixedTimeEquals returns false when the byte lengths differ, and otherwise compares every
        // byte regardless of where the first mismatch is.
        return CryptographicOperations.FixedTimeEquals(providedBytes, expectedBytes);
    }

    public async Task<bool> VerifyAsync(string? token, string? remoteIp, string? bypassHeader, CancellationToken cancellationToken = default)
    {
        if (IsBypassSecret(bypassHeader))
        {
            return true;
        }

        // Blank or whitespace tokens are rejected without a network call.
        if (string.IsNullOrWhiteSpace(token))
        {
            return false;
        }

        try
        {
            var client = _httpClientFactory.CreateClient("Turnstile");

            // A null remoteIp is still written as "remoteip": null, since the default web
            // serializer options do not skip null properties.
            var request = new SiteVerifyRequest
            {
                Secret = _settings.SecretKey,
                Response = token,
                RemoteIp = remoteIp
            };

            var response = await client.PostAsJsonAsync("siteverify", request, cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("Turnstile siteverify call failed with status {StatusCode}.", response.StatusCode);
                return false;
            }

            var result = await response.Content.ReadFromJsonAsync<SiteVerifyResponse>(cancellationToken);
            // A JSON null body gives a null result, and a missing success field defaults to false,
            // so both count as failure; malformed JSON throws and is caught below.
            return result?.Success == true;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Turnstile verification request failed.");
            return false;
        }
    }

    private sealed class SiteVerifyRequest
    {
        [JsonPropertyName("secret")]
        public string Secret { get; init; } = string.Empty;

        [JsonPropertyName("response")]
        public string Response { get; init; } = string.Empty;

        [JsonPropertyName("remoteip")]
        public string? RemoteIp { get; init; }
    }

    private sealed class SiteVerifyResponse
    {
        [JsonPropertyName("success")]
        public bool Success { get; init; }
    }
}
