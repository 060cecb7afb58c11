/*
 * Maps a transfer result, where "0000", "0001" and "200" all count as success. When the top-level
 * message is null, the data description serves as the envelope message.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Calsario.Hubtel.Internal;

namespace Calsario.Hubtel.Transfers.Models;

internal sealed class TransferResultEnvelope : IHubtelEnvelope
{
    [JsonPropertyName("responseCode")]
    public string? ResponseCode { get; init; }

    [JsonPropertyName("message")]
    public string? TopLevelMessage { get; init; }

    [JsonPropertyName("data")]
    public TransferData? Data { get; init; }

    [JsonExtensionData]
    public IDictionary<string, JsonElement>? AdditionalData { get; init; }

    /// <summary>
    /// Any other code, including null, is a failure.
    /// </summary>
    bool IHubtelEnvelope.IsSuccess => ResponseCode is "0000" or "0001" or "200";

    string? IHubtelEnvelope.Message => TopLevelMessage ?? Data?.Description;

    string? IHubtelEnvelope.Code => ResponseCode;
}
