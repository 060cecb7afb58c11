using RalleTo.Domain.Enums;

namespace RalleTo.Application.Payroll;

/// <summary>
/// Records a single manual repayment against a loan, with its amount in major units.
/// </summary>
public record RecordLoanRepaymentRequest
{
    /// <summary>Major-unit amount, e.g. GHS 50.00.</summary>
    public decimal AmountMajor { get; init; }

    /// <summary>
    /// The date the repayment was made, which is separate from when it is recorded.
    /// </summary>
    public DateOnly RepaidDate { get; init; }

    /// <summary>Optional - a short audit-trail note.</summary>
    public string? Notes { get; init; }
}
