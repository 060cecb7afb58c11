/*
 * Holds one staff member's payslip within a payroll run. It keeps snapshots of the name and
 * employee number, the basic salary, allowances and deductions as JSON text, the computed pay
 * figures, and how and when the payslip was paid. The disbursement fields track the status, the
 * client reference, the provider transaction id, the failure reason, and when the payslip was
 * sent.
 */
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class PayslipLine : BaseEntity
{
    public Guid PayrollRunId { get; set; }
    public PayrollRun PayrollRun { get; set; } = null!;

    public Guid StaffId { get; set; }
    public Staff Staff { get; set; } = null!;

    /// <summary>
    /// Copies stored on the line itself, so they are separate from the current values on the linked
    /// Staff record.
    /// </summary>
    public string StaffNameSnapshot { get; set; } = string.Empty;
    public string EmployeeNumberSnapshot { get; set; } = string.Empty;

    public long BasicSalaryMinor { get; set; }
    /// <summary>
    /// Kept as JSON array text, defaulting to the empty array "[]" rather than null.
    /// </summary>
    public string AllowancesJson { get; set; } = "[]";
    public string DeductionsJson { get; set; } = "[]";

    public long GrossMinor { get; set; }
    public long SsnitEmployeeTier1Minor { get; set; }
    public long Tier2EmployeeMinor { get; set; }
    public long SsnitEmployerMinor { get; set; }
    public long PayeMinor { get; set; }
    public long NetPayMinor { get; set; }

    public PayslipPaymentMethod? PaymentMethod { get; set; }
    public DateTimeOffset? PaidAt { get; set; }

    /// <summary>
    /// Copies of the payout channel and the MoMo or bank destination details, held on the line
    /// rather than read through Staff.
    /// </summary>
    public PayoutChannel? PayoutChannelSnapshot { get; set; }
    public string? MomoNetworkSnapshot { get; set; }
    public string? MomoNumberSnapshot { get; set; }
    public string? BankCodeSnapshot { get; set; }
    public string? BankAccountNumberSnapshot { get; set; }
    public string? ResolvedAccountNameSnapshot { get; set; }

    public PayslipDisbursementStatus DisbursementStatus { get; set; }
    public string? DisbursementClientReference { get; set; }
    public string? HubtelTransactionId { get; set; }
    public string? DisbursementFailureReason { get; set; }
    public DateTimeOffset? PayslipSentAt { get; set; }
}
