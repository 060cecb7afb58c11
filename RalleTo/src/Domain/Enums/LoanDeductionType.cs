namespace RalleTo.Domain.Enums;

/// <summary>
/// FixedAmount is the zero value.
/// </summary>
public enum LoanDeductionType
{
    /// <summary>Flat amount deducted every pay run, until fully repaid.</summary>
    FixedAmount,

    /// <summary>A percentage of the staff member's basic salary, computed every pay run.</summary>
    PercentageOfBasicSalary,
}
