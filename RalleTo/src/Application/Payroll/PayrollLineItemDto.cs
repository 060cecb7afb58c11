namespace RalleTo.Application.Payroll;

/// <summary>One named itemised deduction (e.g. "NHIA", "Union dues") on a calculated payslip.</summary>
public record PayrollLineItemDto
{
    public string Name { get; init; } = string.Empty;
    public decimal AmountMajor { get; init; }
    /// <summary>Set when this line is a loan deduction, linking it to the underlying <c>StaffLoan</c>.</summary>
    public Guid? StaffLoanId { get; init; }
}
