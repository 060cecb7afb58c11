/*
 * Represents one school's payroll for a given year and month. It holds an optional pay date, a
 * status, approval details, and stored totals for gross pay, net pay, employer SSNIT and PAYE.
 * Lines holds the payslips and starts as an empty list.
 */
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class PayrollRun : BaseEntity
{
    public Guid SchoolId { get; set; }
    public int Year { get; set; }
    public int Month { get; set; }
    public DateOnly? PayDate { get; set; }
    public PayrollRunStatus Status { get; set; }
    public string? ApprovedBy { get; set; }
    public DateTimeOffset? ApprovedAt { get; set; }
    /// <summary>
    /// These totals are stored values; this class does not sum them from Lines.
    /// </summary>
    public long GrossTotalMinor { get; set; }
    public long NetTotalMinor { get; set; }
    public long SsnitEmployerTotalMinor { get; set; }
    public long PayeTotalMinor { get; set; }
    public DateTimeOffset? LastReminderSentAt { get; set; }
    public bool AutoDisburseSkipped { get; set; }

    public string CreatedBy { get; set; } = string.Empty;

    public ICollection<PayslipLine> Lines { get; set; } = new List<PayslipLine>();
}
