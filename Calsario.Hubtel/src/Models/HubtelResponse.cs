using System.Text.Json;
using System.Text.Json.Serialization;
using Calsario.Hubtel.Internal;

namespace Calsario.Hubtel.Models;

/// <summary>
/// Represents Hubtel's common response envelope.
/// </summary>
/// <typeparam name="T">The response data type.</typeparam>
public sealed class HubtelResponse<T> : IHubtelEnvelope
{
    /// <summary>Hubtel's response status.</summary>
    [JsonPropertyName("status")]
    public string? Status { get; init; }

    /// <summary>Hubtel's response message.</summary>
    [JsonPropertyName("message")]
    public string? Message { get; init; }

    /// <summary>Hubtel's response code.</summary>
    [JsonPropertyName("responseCode")]
    public string? ResponseCode { get; init; }

    /// <summary>Response data supplied by Hubtel.</summary>
    [JsonPropertyName("data")]
    public T? Data { get; init; }

    /// <summary>Fields not represented by the mapped properties.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? AdditionalData { get; init; }

    /// <summary>
    /// Success unless the status is failed, failure or error in any casing, or the response code is
    /// non-blank and not "0000". A reply with neither field counts as success.
    /// </summary>
    bool IHubtelEnvelope.IsSuccess => !IsFailureStatus(Status) && !IsFailureResponseCode(ResponseCode);

    string? IHubtelEnvelope.Code => ResponseCode;

    private static bool IsFailureStatus(string? status) =>
        status is not null &&
        (status.Equals("failed", StringComparison.OrdinalIgnoreCase) ||
         status.Equals("failure", StringComparison.OrdinalIgnoreCase) ||
         status.Equals("error", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// A null or blank code is not a failure; only a present code other than "0000" is.
    /// </summary>
    private static bool IsFailureResponseCode(string? responseCode) =>
        !string.IsNullOrWhiteSpace(responseCode) &&
        !responseCode.Equals("0000", StringComparison.Ordinal);
}
