/*
 * Holds a balance or commission transfer callback exactly as deserialized. Unrecognized top-level
 * and data fields are kept in AdditionalData dictionaries, and meta is kept as raw JSON.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Calsario.Hubtel.Webhooks.Models;

/// <summary>Payload sent for a Hubtel balance or commission transfer.</summary>
public sealed class BalanceTransferCallback
{
    [JsonPropertyName("responseCode")] public string? ResponseCode { get; init; }
    [JsonPropertyName("message")] public string? Message { get; init; }
    [JsonPropertyName("data")] public BalanceTransferCallbackData? Data { get; init; }
    [JsonExtensionData] public IDictionary<string, JsonElement>? AdditionalData { get; init; }
    /// <summary>
    /// Treats both "0000" and "200" as success, unlike TransferCallback. Any other code, or a
    /// missing one, gives false.
    /// </summary>
    public bool IsSuccessful => ResponseCode is "0000" or "200";
}

/// <summary>Nested data payload for a Hubtel balance or commission transfer.</summary>
public sealed class BalanceTransferCallbackData
{
    [JsonPropertyName("clientReference")] public string? ClientReference { get; init; }
    [JsonPropertyName("description")] public string? Description { get; init; }
    [JsonPropertyName("amount")] public decimal? Amount { get; init; }
    [JsonPropertyName("charges")] public decimal? Charges { get; init; }
    /// <summary>
    /// Kept as a JsonElement so that meta of any shape deserializes without a dedicated type.
    /// </summary>
    [JsonPropertyName("meta")] public JsonElement? Meta { get; init; }
    [JsonPropertyName("recipientName")] public string? RecipientName { get; init; }
    [JsonExtensionData] public IDictionary<string, JsonElement>? AdditionalData { get; init; }
}
