namespace RalleTo.Domain.Entities;

/// <summary>
/// The organisation's invoice numbering: the last number handed out. A counter rather than
/// <c>MAX(Number) + 1</c> over the invoices, so a number is never handed out twice.
/// </summary>
public class AssessInvoiceNumberCounter : BaseEntity
{
    /// <summary>
    /// One counter per organisation.
    /// </summary>
    public Guid OrganizationId { get; set; }
    /// <summary>
    /// Starts at zero, so the first number handed out is 1; incremented before use.
    /// </summary>
    public int LastNumber { get; set; }
}
