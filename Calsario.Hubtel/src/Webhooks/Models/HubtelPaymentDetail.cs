using System.Text.Json;
using System.Text.Json.Serialization;

namespace Calsario.Hubtel.Webhooks.Models;

/// <summary>Settlement detail nested in a Hubtel payment callback.</summary>
public sealed class HubtelPaymentDetail
{
    /// <summary>Customer mobile-money wallet number, when supplied by Hubtel.</summary>
    [JsonPropertyName("mobileMoneyNumber")] public string? MobileMoneyNumber { get; init; }

    /// <summary>
    /// These fields are nullable because each may be absent. A missing amount stays null rather
    /// than becoming zero.
    /// </summary>
    [JsonPropertyName("paymentType")] public string? PaymentType { get; init; }
    [JsonPropertyName("channel")] public string? Channel { get; init; }
    [JsonPropertyName("amountPaid")] public decimal? AmountPaid { get; init; }
    [JsonPropertyName("transactionId")] public string? TransactionId { get; init; }

    /// <summary>Forward-compatible detail fields unknown to this package version.</summary>
    [JsonExtensionData] public IDictionary<string, JsonElement>? AdditionalData { get; init; }
}
