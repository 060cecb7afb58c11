/*
 * Holds the fields read from the data part of a Hubtel transaction status response. Each is
 * nullable, so a field absent from the JSON stays null rather than taking a default, and keys not
 * mapped here are kept in AdditionalData.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Calsario.Hubtel.Transactions.Models;

/// <summary>
/// Represents the locally relevant fields returned for a Hubtel transaction status query.
/// </summary>
public sealed class TransactionStatus
{
    [JsonPropertyName("status")]
    public string? Status { get; init; }

    [JsonPropertyName("clientReference")]
    public string? ClientReference { get; init; }

    [JsonPropertyName("transactionId")]
    public string? TransactionId { get; init; }

    [JsonPropertyName("hubtelTransactionId")]
    public string? HubtelTransactionId { get; init; }

    [JsonPropertyName("externalTransactionId")]
    public string? ExternalTransactionId { get; init; }

    [JsonPropertyName("paymentMethod")]
    public string? PaymentMethod { get; init; }

    [JsonPropertyName("currencyCode")]
    public string? CurrencyCode { get; init; }

    /// <summary>
    /// Amount, charges and net amount are separate fields as sent; nothing here computes one from
    /// the others.
    /// </summary>
    [JsonPropertyName("amount")]
    public decimal? Amount { get; init; }

    [JsonPropertyName("charges")]
    public decimal? Charges { get; init; }

    [JsonPropertyName("amountAfterCharges")]
    public decimal? AmountAfterCharges { get; init; }

    /// <summary>
    /// Nullable, so a missing flag stays distinguishable from false.
    /// </summary>
    [JsonPropertyName("isFulfilled")]
    public bool? IsFulfilled { get; init; }

    [JsonPropertyName("description")]
    public string? Description { get; init; }

    [JsonPropertyName("date")]
    public DateTimeOffset? Date { get; init; }

    [JsonPropertyName("transactionDate")]
    public DateTimeOffset? TransactionDate { get; init; }

    [JsonExtensionData]
    public IDictionary<string, JsonElement>? AdditionalData { get; init; }
}
