/*
 * Carries a parent's billing view: summed amounts, a paged set of bill rows, the payment rows, and
 * the flags and fee percent for paying online.
 */
using RalleTo.Application.Common;
using EvvoRix.Reports;

namespace RalleTo.Application.ParentApp;

public record ParentBillingDto
{
    public decimal TotalBilled       { get; init; }
    public decimal TotalPaid         { get; init; }
    public decimal TotalOutstanding  { get; init; }
    /// <summary>
    /// Bills arrive as one page of rows, while Payments is a plain list.
    /// </summary>
    public required PagedResult<StudentBillsBillRow>    Bills    { get; init; }
    public required List<StudentBillsPaymentRow>        Payments { get; init; }
    public bool    CanPayOnline                { get; init; }
    public bool    PassCollectionFeesTaxToParent { get; init; }
    public decimal PlatformFeePercent          { get; init; }
}
