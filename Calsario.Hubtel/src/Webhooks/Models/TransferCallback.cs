/*
 * Holds a transfer account callback exactly as deserialized. Every field is nullable, so absent
 * values stay null, and unknown fields are collected in AdditionalData.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Calsario.Hubtel.Webhooks.Models;

/// <summary>Payload sent for a Hubtel transfer account transaction.</summary>
public sealed class TransferCallback
{
    [JsonPropertyName("responseCode")] public string? ResponseCode { get; init; }
    [JsonPropertyName("message")] public string? Message { get; init; }
    [JsonPropertyName("data")] public TransferCallbackData? Data { get; init; }
    [JsonExtensionData] public IDictionary<string, JsonElement>? AdditionalData { get; init; }
    /// <summary>
    /// Only the exact string "0000" counts as success. "200", which BalanceTransferCallback
    /// accepts, gives false here, and so does a null code.
    /// </summary>
    public bool IsSuccessful => ResponseCode == "0000";
}

/// <summary>Nested data payload for a Hubtel transfer account transaction.</summary>
public sealed class TransferCallbackData
{
    /// <summary>
    /// Read independently of Amount and Charges; no value here is derived from or checked against
    /// the others.
    /// </summary>
    [JsonPropertyName("amountDebited")] public decimal? AmountDebited { get; init; }
    [JsonPropertyName("transactionId")] public string? TransactionId { get; init; }
    [JsonPropertyName("description")] public string? Description { get; init; }
    [JsonPropertyName("clientReference")] public string? ClientReference { get; init; }
    [JsonPropertyName("externalTransactionId")] public string? ExternalTransactionId { get; init; }
    [JsonPropertyName("amount")] public decimal? Amount { get; init; }
    [JsonPropertyName("charges")] public decimal? Charges { get; init; }
    [JsonPropertyName("meta")] public JsonElement? Meta { get; init; }
    [JsonPropertyName("recipientName")] public string? RecipientName { get; init; }
    [JsonExtensionData] public IDictionary<string, JsonElement>? AdditionalData { get; init; }
}
