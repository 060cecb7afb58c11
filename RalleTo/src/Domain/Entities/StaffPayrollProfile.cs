/*
 * Payroll settings for one staff member: basic salary in minor units and SSNIT and TIN numbers.
 * Allowances and deductions are kept as raw JSON text. A payout channel goes with mobile money and
 * bank fields, plus the account name resolved for them.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class StaffPayrollProfile : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid StaffId { get; set; }
    public Staff Staff { get; set; } = null!;

    public long BasicSalaryMinor { get; set; }
    public string? SsnitNumber { get; set; }
    public string? TinNumber { get; set; }
    public string? AllowancesJson { get; set; }
    public string? DeductionsJson { get; set; }
    public PayoutChannel PayoutChannel { get; set; }
    public string? MomoNetwork { get; set; }
    public string? MomoNumber { get; set; }
    public string? BankCode { get; set; }
    public string? BankAccountNumber { get; set; }
    public string? ResolvedAccountName { get; set; }
}
