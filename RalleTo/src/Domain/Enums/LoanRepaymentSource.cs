namespace RalleTo.Domain.Enums;

/// <summary>
/// PayrollDeduction is the zero value.
/// </summary>
public enum LoanRepaymentSource
{
    /// <summary>Deducted as part of a payroll run.</summary>
    PayrollDeduction,

    /// <summary>A lump-sum repayment recorded off-cycle by the school's admin/bursar.</summary>
    ManualEntry,
}
