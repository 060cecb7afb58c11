/*
 * Shapes the JSON of an invoice callback: a status and response code at the top, and the payment
 * details under data. At both levels, properties without a matching member go into AdditionalData
 * instead of being dropped.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Calsario.Hubtel.Invoices.Models;

public sealed class InvoiceCallback
{
    [JsonPropertyName("status")]
    public string? Status { get; init; }

    [JsonPropertyName("responseCode")]
    public string? ResponseCode { get; init; }

    [JsonPropertyName("data")]
    public InvoiceCallbackData? Data { get; init; }

    [JsonExtensionData]
    public IDictionary<string, JsonElement>? AdditionalData { get; init; }
}

public sealed class InvoiceCallbackData
{
    /// <summary>
    /// A missing amountPaid reads as 0, since the decimal is not nullable.
    /// </summary>
    [JsonPropertyName("amountPaid")]
    public decimal AmountPaid { get; init; }

    [JsonPropertyName("invoiceId")]
    public string? InvoiceId { get; init; }

    [JsonPropertyName("receiptNumber")]
    public string? ReceiptNumber { get; init; }

    [JsonPropertyName("description")]
    public string? Description { get; init; }

    [JsonPropertyName("paymentMethod")]
    public string? PaymentMethod { get; init; }

    [JsonPropertyName("paymentChannel")]
    public string? PaymentChannel { get; init; }

    [JsonPropertyName("payeePhoneNumber")]
    public string? PayeePhoneNumber { get; init; }

    [JsonPropertyName("paymentDetailId")]
    public string? PaymentDetailId { get; init; }

    [JsonExtensionData]
    public IDictionary<string, JsonElement>? AdditionalData { get; init; }
}
