/*
 * Describes a payment callback payload and its nested payment details as init-only records. Every
 * property is nullable, so any field may be missing from the payload.
 */
namespace EvvoRix.Payments;

public record HubtelCallbackData
{
    public string? CheckoutId { get; init; }
    public string? SalesInvoiceId { get; init; }
    public string? ClientReference { get; init; }
    public string? Status { get; init; }
    public decimal? Amount { get; init; }
    public string? CustomerPhoneNumber { get; init; }
    /// <summary>
    /// This is null when the payload has no details object, so check it before reading its members.
    /// </summary>
    public HubtelPaymentDetails? PaymentDetails { get; init; }
    public string? Description { get; init; }
}

public record HubtelPaymentDetails
{
    public string? MobileMoneyNumber { get; init; }
    public string? PaymentType { get; init; }
    public string? Channel { get; init; }
}
