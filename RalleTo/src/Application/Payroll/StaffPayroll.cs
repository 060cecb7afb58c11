/*
 * Two records for a staff payroll profile: one carries the values a caller sends in, and the other
 * is the read shape. The read shape adds identifiers, staff name, employee number, gross pay and
 * timestamps. It holds the payout channel as text rather than as the enum the input uses.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Payroll;

public record UpsertStaffPayrollProfileRequest
{
    public decimal BasicSalaryMajor { get; init; }
    public string? SsnitNumber { get; init; }
    public string? TinNumber { get; init; }
    /// <summary>
    /// Allowance and deduction lists start empty, so a request that omits them has no lines rather
    /// than null collections.
    /// </summary>
    public List<PayrollLineItemDto> Allowances { get; init; } = new();
    public List<PayrollLineItemDto> Deductions { get; init; } = new();
    public PayoutChannel PayoutChannel { get; init; }
    public string? MomoNetwork { get; init; }
    public string? MomoNumber { get; init; }
    public string? BankCode { get; init; }
    public string? BankAccountNumber { get; init; }
    public string? ResolvedAccountName { get; init; }
}

public record StaffPayrollProfileDto
{
    public Guid Id { get; init; }
    public Guid StaffId { get; init; }
    public string StaffName { get; init; } = string.Empty;
    public string EmployeeNumber { get; init; } = string.Empty;
    public decimal BasicSalaryMajor { get; init; }
    public string? SsnitNumber { get; init; }
    public string? TinNumber { get; init; }
    public List<PayrollLineItemDto> Allowances { get; init; } = new();
    public List<PayrollLineItemDto> Deductions { get; init; } = new();
    /// <summary>
    /// This is a string here, while the request record holds a PayoutChannel enum value.
    /// </summary>
    public string PayoutChannel { get; init; } = string.Empty;
    public string? MomoNetwork { get; init; }
    public string? MomoNumber { get; init; }
    public string? BankCode { get; init; }
    public string? BankAccountNumber { get; init; }
    public string? ResolvedAccountName { get; init; }
    /// <summary>
    /// Gross pay appears only on this record, so the request record gives callers no way to supply
    /// it.
    /// </summary>
    public decimal GrossPayMajor { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset? UpdatedAt { get; init; }
}
