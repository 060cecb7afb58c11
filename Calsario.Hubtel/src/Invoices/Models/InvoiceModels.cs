/*
 * Defines the invoice request models that InvoiceClient validates and sends, and the response
 * models it deserializes. InvoiceResponse<T> is the envelope that SendAsync inspects through
 * IHubtelEnvelope to decide success and read the error code. InvoiceTransactionStatus fills its
 * payment list after deserialization from either of two JSON shapes.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Calsario.Hubtel.Internal;

namespace Calsario.Hubtel.Invoices.Models;

public abstract class InvoiceRequest
{
    public required string InvoiceNumber { get; init; }
    public required DateTimeOffset DueDate { get; init; }
    public required string CreatedBy { get; init; }
    public required string CustomerName { get; init; }
    public required string CustomerPhoneNumber { get; init; }
    public string? CustomerEmail { get; init; }
    public string? Note { get; init; }
    public required IReadOnlyList<InvoiceItem> Items { get; init; }
    public IReadOnlyList<InvoiceAdjustment>? Discounts { get; init; }
    public IReadOnlyList<InvoiceAdjustment>? Fees { get; init; }
    public IReadOnlyList<InvoiceAdjustment>? AppliedTaxes { get; init; }
    /// <summary>
    /// Overrides the configured default callback URL for this one request.
    /// </summary>
    public Uri? CallbackUrl { get; init; }
}

public sealed class CreateInvoiceRequest : InvoiceRequest;

public sealed class RepeatInvoiceRequest : InvoiceRequest
{
    public required string Frequency { get; init; }
    public bool ShouldBeAutoDebited { get; init; }
}

public sealed class InvoiceItem
{
    public required string Description { get; init; }
    public required decimal Quantity { get; init; }
    public required decimal UnitPrice { get; init; }
}

public sealed class InvoiceAdjustment
{
    public required string Name { get; init; }
    public required decimal Value { get; init; }
    public bool IsFlat { get; init; }
}

public sealed class InvoiceResponse<T> : IHubtelEnvelope
{
    [JsonPropertyName("message")]
    public string? Message { get; init; }

    /// <summary>
    /// The code is accepted either as a JSON number or as a numeric string such as "200".
    /// </summary>
    [JsonPropertyName("code")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public int? Code { get; init; }

    [JsonPropertyName("data")]
    public T? Data { get; init; }

    [JsonExtensionData]
    public IDictionary<string, JsonElement>? AdditionalData { get; init; }

    /// <summary>
    /// A missing code counts as success; 200 and 299 succeed, while 300 or 400 fail.
    /// </summary>
    bool IHubtelEnvelope.IsSuccess => Code is null or (>= 200 and < 300);
    /// <summary>
    /// Formatted with the invariant culture; SendAsync uses this text as the response code in the
    /// exception and the log entry.
    /// </summary>
    string? IHubtelEnvelope.Code => Code?.ToString(CultureInfo.InvariantCulture);
}

public sealed class IssuedInvoice
{
    [JsonPropertyName("invoiceId")]
    public string? InvoiceId { get; init; }

    [JsonPropertyName("paymentUrl")]
    public string? PaymentUrl { get; init; }

    [JsonExtensionData]
    public IDictionary<string, JsonElement>? AdditionalData { get; init; }
}

public sealed class InvoiceTransactionStatus : IJsonOnDeserialized
{
    [JsonPropertyName("status")]
    public string? Status { get; init; }

    /// <summary>
    /// The private setter plus JsonInclude lets both the serializer and OnDeserialized assign the
    /// list while callers can only read it. The list starts empty rather than null.
    /// </summary>
    [JsonInclude]
    [JsonPropertyName("payments")]
    public IReadOnlyList<InvoicePayment> Payments { get; private set; } = [];

    [JsonExtensionData]
    public IDictionary<string, JsonElement>? AdditionalData { get; init; }

    /// <summary>
    /// Runs after deserialization. When payments is absent or empty and the unmapped data holds a
    /// paymentDetails array, that array is deserialized into Payments with the shared options. A
    /// non-empty payments array always wins, and paymentDetails stays in AdditionalData either way.
    /// </summary>
    void IJsonOnDeserialized.OnDeserialized()
    {
        if (Payments.Count > 0 ||
            AdditionalData is null ||
            !AdditionalData.TryGetValue("paymentDetails", out var paymentDetails) ||
            paymentDetails.ValueKind != JsonValueKind.Array)
        {
            return;
        }

        Payments = paymentDetails.Deserialize<List<InvoicePayment>>(HubtelJson.Options) ?? [];
    }
}

public sealed class InvoicePayment
{
    [JsonPropertyName("id")]
    public string? Id { get; init; }

    [JsonPropertyName("amountPaid")]
    public decimal AmountPaid { get; init; }

    [JsonPropertyName("amountDue")]
    public decimal AmountDue { get; init; }

    [JsonPropertyName("paymentMethod")]
    public string? PaymentMethod { get; init; }

    [JsonPropertyName("status")]
    public string? Status { get; init; }

    /// <summary>
    /// Not nullable, so a missing paymentDate reads as the default DateTimeOffset.
    /// </summary>
    [JsonPropertyName("paymentDate")]
    public DateTimeOffset PaymentDate { get; init; }

    [JsonPropertyName("orderId")]
    public string? OrderId { get; init; }

    [JsonPropertyName("receiptNumber")]
    public string? ReceiptNumber { get; init; }

    [JsonExtensionData]
    public IDictionary<string, JsonElement>? AdditionalData { get; init; }
}
