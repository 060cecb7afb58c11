/*
 * Join row linking one statutory payment record to one payroll run it covers, with navigation to
 * both.
 */
namespace RalleTo.Domain.Entities;

public class StatutoryPaymentRecordRun : BaseEntity
{
    public Guid StatutoryPaymentRecordId { get; set; }
    public StatutoryPaymentRecord StatutoryPaymentRecord { get; set; } = null!;

    public Guid PayrollRunId { get; set; }
    public PayrollRun PayrollRun { get; set; } = null!;
}
