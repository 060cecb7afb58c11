/*
 * Holds one school's payroll schedule. The pay day defaults to the 25th and reminders go 2 days
 * ahead. Auto-disbursement stays off until it is enabled, and the consent actor and time are
 * recorded. There is also an optional low-balance alert threshold with a sent flag.
 */
namespace RalleTo.Domain.Entities;

public class PayrollScheduleSettings : BaseEntity
{
    public Guid SchoolId { get; set; }
    public School School { get; set; } = null!;
    public int PayDayOfMonth { get; set; } = 25;
    public int ReminderLeadDays { get; set; } = 2;
    public bool AutoDisburseEnabled { get; set; }
    public string? ConsentGivenByActor { get; set; }
    public DateTimeOffset? ConsentGivenAt { get; set; }
    public decimal? LowBalanceAlertThresholdMajor { get; set; }
    public bool LowBalanceAlertSent { get; set; }
}
