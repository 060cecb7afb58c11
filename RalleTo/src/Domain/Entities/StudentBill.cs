/*
 * One fee bill for a student's enrollment in a term, created from a fee template, with a bill
 * number and snapshotted category and class names. Amounts are whole minor units.
 * RecalculateBalance derives AmountDue and Status from OriginalAmount, ExclusionAmount and
 * AmountPaid, so it must run after any of those change.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class StudentBill : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid EnrollmentId { get; set; }
    public Enrollment Enrollment { get; set; } = null!;
    public Guid StudentId { get; set; }
    public Student Student { get; set; } = null!;
    public Guid FeeTemplateId { get; set; }
    public FeeTemplate FeeTemplate { get; set; } = null!;
    public Guid TermId { get; set; }
    public Term Term { get; set; } = null!;

    public required string BillNumber { get; set; }
    public required string FeeCategoryName { get; set; }
    public required string ClassName { get; set; }

    public long OriginalAmount { get; set; }
    public long AmountDue { get; set; }
    public long AmountPaid { get; set; }

    public BillStatus Status { get; set; }

    public ICollection<FeePayment> Payments { get; set; } = new List<FeePayment>();

    // A finance officer can exclude part of a bill (waiver/discount) without abandoning
    // it. The excluded amount is subtracted (clamped at zero) from the balance
    // being collected, but OriginalAmount stays untouched for the audit trail.
    public bool IsExcluded { get; set; }
    /// <summary>
    /// Only this amount affects RecalculateBalance; the IsExcluded flag does not.
    /// </summary>
    public long ExclusionAmount { get; set; }
    public string? ExclusionReason { get; set; }
    public DateTimeOffset? ExcludedAt { get; set; }

    public string? CancellationReason { get; set; }
    public DateTimeOffset? CancelledAt { get; set; }

    public void RecalculateBalance()
    {
        // Example: original 1000, exclusion 300 and paid 500 give payable 700, AmountDue 200 and
        // status PartiallyPaid. An exclusion of 1200 clamps payable to 0.
        var payable = OriginalAmount - ExclusionAmount;
        if (payable < 0) payable = 0;
        AmountDue = payable - AmountPaid;
        // An overpayment leaves AmountDue at zero instead of negative.
        if (AmountDue < 0) AmountDue = 0;

        // A cancelled bill still gets AmountDue refreshed but keeps its Cancelled status.
        if (Status == BillStatus.Cancelled) return;

        // When payable is 0, any AmountPaid, even zero, counts as Paid.
        Status = AmountPaid >= payable
            ? BillStatus.Paid
            : AmountPaid > 0
                ? BillStatus.PartiallyPaid
                : BillStatus.Pending;
    }
}
