/*
 * A loan issued to one staff member. It records principal and remaining balance in minor units, a
 * deduction type and value, settlement mode, status, issuer and issue date. Its recorded
 * repayments are kept in the list.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class StaffLoan : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid StaffId { get; set; }
    public Staff Staff { get; set; } = null!;

    public string Description { get; set; } = string.Empty;
    public long PrincipalAmountMinor { get; set; }
    /// <summary>
    /// Stored as its own field beside Repayments rather than summed from them, so the two must be
    /// kept in step.
    /// </summary>
    public long RemainingBalanceMinor { get; set; }
    public LoanDeductionType DeductionType { get; set; }
    public decimal DeductionValue { get; set; }

    public LoanSettlementMode SettlementMode { get; set; }

    public StaffLoanStatus Status { get; set; }

    public string IssuedBy { get; set; } = string.Empty;
    public DateOnly IssuedDate { get; set; }

    public List<StaffLoanRepayment> Repayments { get; set; } = [];
}
