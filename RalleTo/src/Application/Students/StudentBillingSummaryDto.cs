/*
 * Immutable record of a student's bill counts by status and their money totals, with amounts held
 * as decimal to avoid binary floating-point rounding.
 */
namespace RalleTo.Application.Students;

public record StudentBillingSummaryDto
{
    public int BillCount { get; init; }
    public int PendingBillCount { get; init; }
    public int PaidBillCount { get; init; }
    public int CancelledBillCount { get; init; }
    public decimal TotalOriginalAmount { get; init; }
    public decimal TotalExclusionAmount { get; init; }
    public decimal TotalAmountPaid { get; init; }
    public decimal TotalAmountDue { get; init; }
}
