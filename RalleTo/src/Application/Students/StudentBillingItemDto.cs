/*
 * Immutable record that carries one student bill for display: its labels, amounts and status, plus
 * the payments recorded against it.
 */
namespace RalleTo.Application.Students;

public record StudentBillingItemDto
{
    public Guid Id { get; init; }
    public string BillNumber { get; init; } = string.Empty;
    public string FeeCategoryName { get; init; } = string.Empty;
    public string AcademicYearName { get; init; } = string.Empty;
    public string TermName { get; init; } = string.Empty;
    public decimal OriginalAmount { get; init; }
    public decimal AmountPaid { get; init; }
    public decimal AmountDue { get; init; }
    public bool IsExcluded { get; init; }
    public string Status { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to an empty list, so an item built without payments can still be enumerated without
    /// a null check.
    /// </summary>
    public List<StudentBillPaymentDto> Payments { get; init; } = new();
}
