namespace RalleTo.Domain.Entities;

/// <summary>
/// One tax applied to an invoice — its own rate and computed amount, so it stays true even if
/// the organisation edits or disables that rate later.
/// </summary>
public class AssessInvoiceTax : BaseEntity
{
    /// <summary>
    /// Belongs to exactly one invoice.
    /// </summary>
    public Guid InvoiceId { get; set; }
    public AssessInvoice Invoice { get; set; } = null!;

    /// <summary>The saved rate this came from, when there was one.</summary>
    public Guid? TaxRateId { get; set; }

    /// <summary>
    /// Copied from the saved rate at the time, so a later rename does not change this invoice.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Rate used for this invoice, in basis points.
    /// </summary>
    public int RateBasisPoints { get; set; }
    /// <summary>
    /// For example 250 basis points on 10000 gives 10000 × 250 / 10000 = 250.
    /// </summary>
    public long AmountMinor { get; set; }
    public int SortOrder { get; set; }
}
