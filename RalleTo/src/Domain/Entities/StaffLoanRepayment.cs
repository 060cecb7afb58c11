using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// One repayment against a loan, made through payroll or by hand.
/// </summary>
public class StaffLoanRepayment : BaseEntity
{
    public Guid StaffLoanId { get; set; }
    public StaffLoan StaffLoan { get; set; } = null!;

    // Stored as the absolute amount repaid.
    public long AmountMinor { get; set; }
    /// <summary>
    /// Defaults to the time the object is created.
    /// </summary>
    public DateTimeOffset RepaidAt { get; set; } = DateTimeOffset.UtcNow;
    public LoanRepaymentSource Source { get; set; }
    public string? Notes { get; set; }

    // For PayrollDeduction repayments — ties the repayment to the exact PayslipLine
    // whose loan deduction it represents.
    public Guid? PayslipLineId { get; set; }

    public string RecordedByActor { get; set; } = string.Empty;
}
