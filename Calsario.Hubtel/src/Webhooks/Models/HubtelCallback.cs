using System.Text.Json;
using System.Text.Json.Serialization;

namespace Calsario.Hubtel.Webhooks.Models;

/// <summary>Payment callback posted by Hubtel to a merchant-configured callback URL.</summary>
public sealed class HubtelCallback
{
    /// <summary>Hubtel response code for the callback.</summary>
    [JsonPropertyName("ResponseCode")] public string? ResponseCode { get; init; }

    /// <summary>Human-readable callback status message.</summary>
    [JsonPropertyName("Message")] public string? Message { get; init; }

    /// <summary>Payment callback details.</summary>
    [JsonPropertyName("Data")] public HubtelCallbackData? Data { get; init; }

    /// <summary>Forward-compatible payload fields unknown to this package version.</summary>
    [JsonExtensionData] public IDictionary<string, JsonElement>? AdditionalData { get; init; }
}

/// <summary>Nested data payload for a Hubtel payment callback.</summary>
public sealed class HubtelCallbackData
{
    /// <summary>Overall transaction status.</summary>
    [JsonPropertyName("status")] public string? Status { get; init; }

    /// <summary>Transaction amount, when supplied by Hubtel.</summary>
    [JsonPropertyName("amount")] public decimal? Amount { get; init; }

    /// <summary>Customer phone number used for the payment, when supplied by Hubtel.</summary>
    [JsonPropertyName("customerPhoneNumber")] public string? CustomerPhoneNumber { get; init; }

    /// <summary>Merchant-provided description repeated in the callback, when supplied by Hubtel.</summary>
    [JsonPropertyName("description")] public string? Description { get; init; }

    /// <summary>Detailed settlement/payment records supplied by Hubtel, when available.</summary>
    [JsonPropertyName("paymentDetails")] public IReadOnlyList<HubtelPaymentDetail>? PaymentDetails { get; init; }

    /// <summary>Hubtel merchant checkout id.</summary>
    [JsonPropertyName("checkoutId")] public string? CheckoutId { get; init; }

    /// <summary>Hubtel sales invoice id, when supplied by Hubtel.</summary>
    [JsonPropertyName("salesInvoiceId")] public string? SalesInvoiceId { get; init; }

    /// <summary>Merchant-supplied client reference, repeated by Hubtel, when available.</summary>
    [JsonPropertyName("clientReference")] public string? ClientReference { get; init; }

    /// <summary>Forward-compatible data fields unknown to this package version.</summary>
    [JsonExtensionData] public IDictionary<string, JsonElement>? AdditionalData { get; init; }
}
