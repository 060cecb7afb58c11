/*
 * Sends JSON requests over a shared HttpClient and turns every reply into either a typed envelope
 * or a HubtelException. The constructor configures the client once with the credentials' timeout,
 * a Basic Authorization header and a JSON Accept header. GetAsync and PostAsync both go through
 * SendAsync, which deserializes the body into the envelope type. An HTTP error status, an
 * unreadable body or an envelope whose IsSuccess is false is logged and thrown, with details taken
 * from the envelope or the raw JSON. ErrorSourceName, supplied by each subclass, labels messages
 * and log entries.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Calsario.Hubtel.Internal;

internal abstract class HubtelApiClient
{
    private readonly HttpClient _httpClient;
    private readonly ILogger _logger;

    protected HubtelApiClient(HttpClient httpClient, IHubtelApiCredentials credentials, ILogger? logger = null)
    {
        ArgumentNullException.ThrowIfNull(httpClient);
        ArgumentNullException.ThrowIfNull(credentials);

        _httpClient = httpClient;
        _httpClient.Timeout = credentials.Timeout;
        // The Basic credential is the Base64 of the UTF-8 text "username:password", and it goes
        // out with every request on this client.
        var credential = Convert.ToBase64String(
            Encoding.UTF8.GetBytes($"{credentials.BasicAuthUsername}:{credentials.BasicAuthPassword}"));
        _httpClient.DefaultRequestHeaders.Authorization =
            new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", credential);
        _httpClient.DefaultRequestHeaders.Accept.Add(
            new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
        _logger = logger ?? NullLogger.Instance;
    }

    protected abstract string ErrorSourceName { get; }

    protected Task<TEnvelope> GetAsync<TEnvelope>(Uri uri, CancellationToken cancellationToken)
        where TEnvelope : class, IHubtelEnvelope =>
        SendAsync<TEnvelope>(HttpMethod.Get, uri, payload: null, cancellationToken);

    protected Task<TEnvelope> PostAsync<TEnvelope>(Uri uri, object payload, CancellationToken cancellationToken)
        where TEnvelope : class, IHubtelEnvelope =>
        SendAsync<TEnvelope>(HttpMethod.Post, uri, payload, cancellationToken);

    protected async Task<TEnvelope> SendAsync<TEnvelope>(
        HttpMethod method,
        Uri uri,
        object? payload,
        CancellationToken cancellationToken)
        where TEnvelope : class, IHubtelEnvelope
    {
        using var request = new HttpRequestMessage(method, uri);
        if (payload is not null)
        {
            request.Content = JsonContent.Create(payload, options: HubtelJson.Options);
        }

        using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        // The body is read as text whatever the status, so the same string serves both
        // deserialization and error parsing.
        var content = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

        TEnvelope? result = null;
        try
        {
            result = JsonSerializer.Deserialize<TEnvelope>(content, HubtelJson.Options);
        }
        catch (JsonException exception) when (response.IsSuccessStatusCode)
        {
            // Unparsable JSON on a success status has no envelope to report from, so it fails here
            // with no response code and no error element.
            throw new HubtelException(
                $"{ErrorSourceName} returned an invalid JSON response.",
                response.StatusCode,
                null,
                null,
                exception);
        }
        catch (JsonException)
        {
            // Non-success status: the result stays null and the failure is reported below.
        }

        // A 200 reply whose envelope reports failure, for example code 400, still lands here and
        // throws.
        if (!response.IsSuccessStatusCode || result is null || !result.IsSuccess)
        {
            var errorElement = TryParse(content);
            // The message falls back in this order: the envelope's Message, then a string
            // "message" property in the raw JSON, then the HTTP reason phrase, then a generic
            // text.
            var message = result?.Message
                ?? GetString(errorElement, "message")
                ?? response.ReasonPhrase
                ?? $"An unknown {ErrorSourceName} error occurred.";
            var responseCode = result?.Code ?? GetString(errorElement, "responseCode");

            HubtelLoggerExtensions.RequestFailed(
                _logger, ErrorSourceName, method, uri, response.StatusCode, responseCode, message);

            throw new HubtelException(message, response.StatusCode, responseCode, errorElement);
        }

        HubtelLoggerExtensions.RequestSucceeded(_logger, ErrorSourceName, method, uri, response.StatusCode);
        return result!;
    }

    private static JsonElement? TryParse(string content)
    {
        try
        {
            using var document = JsonDocument.Parse(content);
            // Clone keeps the element usable after the document is disposed. A body that is not
            // JSON, such as an empty string, gives null.
            return document.RootElement.Clone();
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Returns null unless the element is a JSON object whose named property holds a string;
    /// {"message": 5} gives null.
    /// </summary>
    private static string? GetString(JsonElement? element, string propertyName)
    {
        if (element is not { ValueKind: JsonValueKind.Object } value ||
            !value.TryGetProperty(propertyName, out var property) ||
            property.ValueKind != JsonValueKind.String)
        {
            return null;
        }

        return property.GetString();
    }
}
