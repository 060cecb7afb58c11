/*
 * Immutable record for one payment, linked to its bill by StudentBillId and holding the bill's
 * number and names beside the payment's own fields.
 */
namespace RalleTo.Application.Students;

public record StudentPaymentHistoryItemDto
{
    public Guid Id { get; init; }
    public Guid StudentBillId { get; init; }
    public string BillNumber { get; init; } = string.Empty;
    public string FeeCategoryName { get; init; } = string.Empty;
    public string AcademicYearName { get; init; } = string.Empty;
    public string TermName { get; init; } = string.Empty;
    public decimal AmountPaid { get; init; }
    /// <summary>
    /// DateOnly holds only the calendar day, with no time of day or time zone.
    /// </summary>
    public DateOnly PaymentDate { get; init; }
    /// <summary>
    /// Nullable, unlike most strings here, which default to empty.
    /// </summary>
    public string? ReferenceNo { get; init; }
    public string Method { get; init; } = string.Empty;
    public string? Note { get; init; }
}
