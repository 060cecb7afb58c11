using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// Money an organisation records against an invoice by hand — cash, bank, mobile money — rather
/// than through a gateway.
/// </summary>
public class AssessInvoicePayment : BaseEntity
{
    /// <summary>
    /// Each recorded payment belongs to exactly one invoice.
    /// </summary>
    public Guid InvoiceId { get; set; }
    public AssessInvoice Invoice { get; set; } = null!;

    /// <summary>Amount received, in minor units.</summary>
    public long AmountMinor { get; set; }

    /// <summary>
    /// How the money arrived, such as cash, bank or mobile money.
    /// </summary>
    public AssessInvoiceManualMethod Method { get; set; }
    /// <summary>
    /// Free-text reference from the payer or bank; optional.
    /// </summary>
    public string? Reference { get; set; }

    /// <summary>When the money actually arrived — which can be earlier than when it was typed in.</summary>
    public DateTimeOffset ReceivedAt { get; set; }

    /// <summary>
    /// Snapshot of who typed it in.
    /// </summary>
    public string RecordedByName { get; set; } = string.Empty;
}
