using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

// Records an actual off-platform SSNIT or GRA remittance. The platform never
// moves money for these — the school pays, then records it here.
public class StatutoryPaymentRecord : BaseEntity
{
    /// <summary>
    /// Amount in minor units, as recorded by the school.
    /// </summary>
    public Guid SchoolId { get; set; }
    public StatutoryPaymentType PaymentType { get; set; }
    public long AmountPaidMinor { get; set; }
    public string ReceiptReference { get; set; } = string.Empty;
    public DateOnly PaidDate { get; set; }
    public string? Notes { get; set; }
    public string SubmittedByActor { get; set; } = string.Empty;

    /// <summary>
    /// Payroll runs that this remittance covers.
    /// </summary>
    public List<StatutoryPaymentRecordRun> CoveredRuns { get; set; } = [];
}
