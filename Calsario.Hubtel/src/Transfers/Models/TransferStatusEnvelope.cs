/*
 * Maps the response to a transfer status lookup. IsSuccess holds only for responseCode "0000", so
 * missing codes and any other value count as failures, and Code returns responseCode.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Calsario.Hubtel.Internal;

namespace Calsario.Hubtel.Transfers.Models;

internal sealed class TransferStatusEnvelope : IHubtelEnvelope
{
    [JsonPropertyName("responseCode")]
    public string? ResponseCode { get; init; }

    [JsonPropertyName("message")]
    public string? Message { get; init; }

    [JsonPropertyName("data")]
    public TransferStatus? Data { get; init; }

    [JsonExtensionData]
    public IDictionary<string, JsonElement>? AdditionalData { get; init; }

    bool IHubtelEnvelope.IsSuccess => ResponseCode == "0000";

    string? IHubtelEnvelope.Code => ResponseCode;
}
