using RalleTo.Domain.Enums;

namespace RalleTo.Application.Payroll;

/// <summary>
/// Request to issue a loan to a staff member; amounts are in major units, not the minor units used
/// elsewhere.
/// </summary>
public record IssueStaffLoanRequest
{
    public Guid StaffId { get; init; }
    public string Description { get; init; } = string.Empty;

    /// <summary>Major-unit amount, e.g. GHS 1000.00.</summary>
    public decimal PrincipalAmountMajor { get; init; }

    public LoanDeductionType DeductionType { get; init; }

    /// <summary>The installment amount (Major) or the rate percentage, depending on <see cref="DeductionType"/>.</summary>
    public decimal DeductionValue { get; init; }

    public LoanSettlementMode SettlementMode { get; init; }
    public DateOnly IssuedDate { get; init; }
}
