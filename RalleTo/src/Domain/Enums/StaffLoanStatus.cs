namespace RalleTo.Domain.Enums;

public enum StaffLoanStatus
{
    /// <summary>Normal, repayment-tracking state.</summary>
    Active,

    /// <summary>No auto-deduction, but the loan stays on the books until resumed.</summary>
    Paused,

    /// <summary>Fully repaid.</summary>
    Completed,

    /// <summary>Wound down, e.g. staff member separates from the school.</summary>
    Cancelled,
}
