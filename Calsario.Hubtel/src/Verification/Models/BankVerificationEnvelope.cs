/*
 * Maps the JSON body of a bank-account verification response and keeps unknown top-level fields in
 * AdditionalData. It reports success only when the response code and a returned name are both
 * present.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Calsario.Hubtel.Internal;

namespace Calsario.Hubtel.Verification.Models;

internal sealed class BankVerificationEnvelope : IHubtelEnvelope
{
    [JsonPropertyName("message")] public string? Message { get; init; }
    [JsonPropertyName("responseCode")] public string? ResponseCode { get; init; }
    [JsonPropertyName("data")] public BankVerificationData? Data { get; init; }
    [JsonExtensionData] public IDictionary<string, JsonElement>? AdditionalData { get; init; }
    /// <summary>
    /// A "0000" code still counts as failure when the name is null, empty or whitespace, as in
    /// {"responseCode":"0000","data":{"name":" "}}.
    /// </summary>
    bool IHubtelEnvelope.IsSuccess => ResponseCode == "0000" && !string.IsNullOrWhiteSpace(Data?.Name);
    string? IHubtelEnvelope.Code => ResponseCode;
}

internal sealed class BankVerificationData
{
    [JsonPropertyName("name")] public string? Name { get; init; }
}
