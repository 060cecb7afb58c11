namespace RalleTo.Domain.Entities;

/// <summary>
/// One row on an invoice — what it was for, how many, and at what rate.
/// </summary>
public class AssessInvoiceLine : BaseEntity
{
    /// <summary>
    /// A line belongs to exactly one invoice.
    /// </summary>
    public Guid InvoiceId { get; set; }
    public AssessInvoice Invoice { get; set; } = null!;

    public string Description { get; set; } = string.Empty;

    /// <summary>Quantity in hundredths, so 1.5 days is 150 and the line total is never invented by floating point.</summary>
    public int QuantityHundredths { get; set; } = 100;

    /// <summary>
    /// Per whole unit, in minor units.
    /// </summary>
    public long UnitPriceMinor { get; set; }

    /// <summary>Quantity × unit price.</summary>
    public long LineTotalMinor { get; set; }

    /// <summary>
    /// Display position among the invoice's lines.
    /// </summary>
    public int SortOrder { get; set; }
}
