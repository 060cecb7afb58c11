namespace RalleTo.Application.Payroll;

/// <summary>
/// Response projection for a recorded repayment on a staff loan.
/// </summary>
public record StaffLoanRepaymentDto
{
    public Guid Id { get; init; }
    public decimal AmountMajor { get; init; }
    public DateTimeOffset RepaidAt { get; init; }
    public string Source { get; init; } = string.Empty;
    public string RecordedByActor { get; init; } = string.Empty;
    public string? Notes { get; init; }
    /// <summary>
    /// Null when the repayment was not tied to a payslip line.
    /// </summary>
    public Guid? PayslipLineId { get; init; }
}

/// <summary>
/// Response projection for a staff loan — includes the staff name and employee number, plus the
/// loan's repayment history as a child collection.
/// </summary>
public record StaffLoanDto
{
    public Guid Id { get; init; }
    public Guid StaffId { get; init; }
    public string StaffName { get; init; } = string.Empty;
    /// <summary>
    /// Declared nullable yet initialised to an empty string, so a DTO built without setting it
    /// holds "" rather than null; consumers should treat both as "no employee number".
    /// </summary>
    public string? EmployeeNumber { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public decimal PrincipalAmountMajor { get; init; }
    /// <summary>
    /// Kept separately from PrincipalAmountMajor, so it is not derivable by summing Repayments
    /// here; the two can be read side by side for progress.
    /// </summary>
    public decimal RemainingBalanceMajor { get; init; }
    public string DeductionType { get; init; } = string.Empty;
    /// <summary>
    /// Interpreted according to DeductionType, which is carried as a string.
    /// </summary>
    public decimal DeductionValue { get; init; }
    public string SettlementMode { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public DateOnly IssuedDate { get; init; }
    public string IssuedBy { get; init; } = string.Empty;
    /// <summary>Repayment history of the loan.</summary>
    public List<StaffLoanRepaymentDto> Repayments { get; init; } = [];
    public DateTimeOffset CreatedAt { get; init; }
}
