namespace RalleTo.Domain.Entities;

/// <summary>
/// An append-only ledger line. The balance is never assigned directly — every top-up and every send appends a row, and `BalanceAfter` records where the wallet stood, so a refund or a support question is always traceable.
/// </summary>
public class AssessSmsCreditEntry : BaseEntity
{
    /// <summary>
    /// Rows for one organization, read in creation order, give its credit history.
    /// </summary>
    public Guid OrganizationId { get; set; }

    /// <summary>Positive for a top-up, negative for a send (or a refund, which is also positive).</summary>
    public int Delta { get; set; }

    /// <summary>
    /// Free text saying why the credit moved.
    /// </summary>
    public string Reason { get; set; } = string.Empty;

    /// <summary>Set when a send spent the credit — null on a top-up.</summary>
    public Guid? BookingId { get; set; }

    /// <summary>Set when a top-up was paid through an invoice line (provider-reported or support-approved).</summary>
    public Guid? InvoiceId { get; set; }

    /// <summary>Balance right after this line — the answer to "what did the wallet say when..." the auditor asks first.</summary>
    public int BalanceAfter { get; set; }
}
