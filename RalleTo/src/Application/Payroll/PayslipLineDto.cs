/*
 * Holds one staff member's payslip line as an init-only record: the basic salary, the allowance
 * and deduction item lists, the gross and net amounts with the figures between them, and the
 * payout and disbursement fields.
 */
namespace RalleTo.Application.Payroll;

public record PayslipLineDto
{
    public Guid Id { get; init; }
    public Guid StaffId { get; init; }
    public string StaffName { get; init; } = string.Empty;
    public string EmployeeNumber { get; init; } = string.Empty;
    public decimal BasicSalaryMajor { get; init; }
    /// <summary>
    /// Both lists start empty, so callers can iterate or add without null checks; init-only stops
    /// replacing a list after construction but not changing its contents.
    /// </summary>
    public List<PayrollLineItemDto> Allowances { get; init; } = new();
    public List<PayrollLineItemDto> Deductions { get; init; } = new();
    public decimal GrossMajor { get; init; }
    public decimal SsnitEmployeeTier1Major { get; init; }
    public decimal Tier2EmployeeMajor { get; init; }
    public decimal SsnitEmployerMajor { get; init; }
    public decimal PayeMajor { get; init; }
    public decimal NetPayMajor { get; init; }
    public string PaymentMethod { get; init; } = string.Empty;
    public DateTimeOffset? PaidAt { get; init; }
    public bool HasPayoutAccount { get; init; }
    public string? PayoutChannel { get; init; }
    public string? ResolvedAccountName { get; init; }
    /// <summary>
    /// Defaults to NotStarted when no disbursement status is set.
    /// </summary>
    public string DisbursementStatus { get; init; } = "NotStarted";
    public string? DisbursementFailureReason { get; init; }

    public DateTimeOffset? PayslipSentAt { get; init; }
}
