/*
 * Request bodies for recording a manual payment against an invoice and for voiding one with an
 * optional reason.
 */
namespace RalleTo.Application.Assess;

public class RecordInvoicePaymentRequest
{
    public long AmountMinor { get; init; }
    public string Method { get; init; } = string.Empty;
    public string? Reference { get; init; }
    public DateTimeOffset? ReceivedAt { get; init; }
}

public class VoidInvoiceRequest
{
    public string? Reason { get; init; }
}
