namespace RalleTo.Domain.Enums;

/// <summary>
/// AutoDeductFromPayroll is the zero value.
/// </summary>
public enum LoanSettlementMode
{
    /// <summary>Repayment is deducted automatically from the staff member's pay.</summary>
    AutoDeductFromPayroll,

    /// <summary>Repayment only arrives via manual entries recorded off-cycle; no payroll run touches this loan.</summary>
    ManualSettlement,
}
