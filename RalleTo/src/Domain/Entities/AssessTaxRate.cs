namespace RalleTo.Domain.Entities;

/// <summary>A saved VAT/levy the organisation reaches for, so it is not retyped on every invoice.</summary>
public class AssessTaxRate : BaseEntity
{
    /// <summary>
    /// Each organisation keeps its own list of rates.
    /// </summary>
    public Guid OrganizationId { get; set; }
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Basis points, one ten-thousandth of the whole — 2.5% is 250. An integer, so a rate can
    /// neither round nor drift the way a percentage that passed through a float and back can.
    /// </summary>
    public int RateBasisPoints { get; set; }

    /// <summary>
    /// False hides a rate from new invoices; invoices already taxed keep their own copy of it.
    /// </summary>
    public bool IsActive { get; set; } = true;
    /// <summary>
    /// Display order when choosing a rate.
    /// </summary>
    public int SortOrder { get; set; }
}
