using System.Net;
using System.Text.Json;

namespace Calsario.Hubtel;

/// <summary>
/// Represents a sanitized Hubtel API failure. The raw response body is retained as
/// <see cref="JsonElement"/> for diagnostics.
/// </summary>
public sealed class HubtelException : HttpRequestException
{
    /// <summary>
    /// Passes the status code to HttpRequestException so callers catching the base type still read
    /// StatusCode. ResponseCode and Response stay null when the endpoint supplied none.
    /// </summary>
    public HubtelException(
        string message,
        HttpStatusCode statusCode,
        string? responseCode = null,
        JsonElement? response = null,
        Exception? innerException = null)
        : base(message, innerException, statusCode)
    {
        ResponseCode = responseCode;
        Response = response;
    }

    /// <summary>Hubtel-specific response code, when supplied by the endpoint.</summary>
    public string? ResponseCode { get; }

    /// <summary>The parsed raw Hubtel response body, when it could be read safely.</summary>
    public JsonElement? Response { get; }
}
