/*
 * Maps Hubtel's balance response, with the nested amount in BalanceData. Through IHubtelEnvelope
 * it reports success only when responseCode is exactly "0000".
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Calsario.Hubtel.Internal;

namespace Calsario.Hubtel.Transfers.Models;

internal sealed class BalanceEnvelope : IHubtelEnvelope
{
    [JsonPropertyName("responseCode")]
    public string? ResponseCode { get; init; }

    [JsonPropertyName("message")]
    public string? Message { get; init; }

    [JsonPropertyName("data")]
    public BalanceData? Data { get; init; }

    [JsonExtensionData]
    public IDictionary<string, JsonElement>? AdditionalData { get; init; }

    /// <summary>
    /// Ordinal match, so a null or missing code counts as failure.
    /// </summary>
    bool IHubtelEnvelope.IsSuccess => ResponseCode == "0000";

    string? IHubtelEnvelope.Code => ResponseCode;
}

internal sealed class BalanceData
{
    [JsonPropertyName("amount")]
    public decimal? Amount { get; init; }
}
