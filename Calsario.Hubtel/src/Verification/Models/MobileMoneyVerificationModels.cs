/*
 * Maps Hubtel's mobile money verification reply onto an envelope and a data object. The envelope
 * counts as a success only when the code is 0000 and a non-blank account name came back, and it
 * exposes the response code through IHubtelEnvelope.
 */
namespace Calsario.Hubtel.Verification.Models;

using System.Text.Json;
using System.Text.Json.Serialization;
using Calsario.Hubtel.Internal;

internal sealed class MobileMoneyVerificationEnvelope : IHubtelEnvelope
{
    [JsonPropertyName("message")]
    public string? Message { get; init; }

    [JsonPropertyName("responseCode")]
    public string? ResponseCode { get; init; }

    [JsonPropertyName("data")]
    public MobileMoneyVerificationData? Data { get; init; }

    [JsonExtensionData]
    public IDictionary<string, JsonElement>? AdditionalData { get; init; }

    /// <summary>
    /// A 0000 reply with a missing or blank name is therefore treated as a failure.
    /// </summary>
    bool IHubtelEnvelope.IsSuccess
        => this.ResponseCode == "0000" && !string.IsNullOrWhiteSpace(this.Data?.Name);

    string? IHubtelEnvelope.Code => this.ResponseCode;
}

internal sealed class MobileMoneyVerificationData
{
    [JsonPropertyName("isRegistered")]
    public bool? IsRegistered { get; init; }

    [JsonPropertyName("name")]
    public string? Name { get; init; }

    [JsonPropertyName("status")]
    public string? Status { get; init; }

    [JsonPropertyName("profile")]
    public string? Profile { get; init; }
}
