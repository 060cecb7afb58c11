/*
 * Maps the send-money response, where both "0000" and "0001" count as success.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Calsario.Hubtel.Internal;

namespace Calsario.Hubtel.Transfers.Models;

internal sealed class SendMoneyEnvelope : IHubtelEnvelope
{
    [JsonPropertyName("responseCode")]
    public string? ResponseCode { get; init; }

    [JsonPropertyName("message")]
    public string? TopLevelMessage { get; init; }

    [JsonPropertyName("data")]
    public SendMoneyData? Data { get; init; }

    [JsonExtensionData]
    public IDictionary<string, JsonElement>? AdditionalData { get; init; }

    bool IHubtelEnvelope.IsSuccess => ResponseCode is "0000" or "0001";

    /// <summary>
    /// When the top-level message is null, the data description serves as the envelope message; an
    /// empty message does not trigger this fallback.
    /// </summary>
    string? IHubtelEnvelope.Message => TopLevelMessage ?? Data?.Description;

    string? IHubtelEnvelope.Code => ResponseCode;
}
