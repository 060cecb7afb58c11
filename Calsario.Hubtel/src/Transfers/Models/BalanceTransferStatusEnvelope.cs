/*
 * Maps the response to a balance transfer status lookup. It counts as successful only when
 * responseCode equals "0000", so a null code or any other value is a failure.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Calsario.Hubtel.Internal;

namespace Calsario.Hubtel.Transfers.Models;

internal sealed class BalanceTransferStatusEnvelope : IHubtelEnvelope
{
    [JsonPropertyName("message")]
    public string? Message { get; init; }

    [JsonPropertyName("responseCode")]
    public string? ResponseCode { get; init; }

    [JsonPropertyName("data")]
    public BalanceTransferStatus? Data { get; init; }

    [JsonExtensionData]
    public IDictionary<string, JsonElement>? AdditionalData { get; init; }

    bool IHubtelEnvelope.IsSuccess => ResponseCode == "0000";

    string? IHubtelEnvelope.Code => ResponseCode;
}
