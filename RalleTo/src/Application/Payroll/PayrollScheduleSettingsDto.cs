/*
 * A fresh instance supplies the defaults GetAsync returns when a school has no stored schedule:
 * pay day 25, two reminder lead days.
 */
namespace RalleTo.Application.Payroll;

public record PayrollScheduleSettingsDto
{
    public int PayDayOfMonth { get; init; } = 25;
    public int ReminderLeadDays { get; init; } = 2;
    public bool AutoDisburseEnabled { get; init; }
    public string? ConsentGivenByActor { get; init; }
    public DateTimeOffset? ConsentGivenAt { get; init; }
    public decimal? LowBalanceAlertThresholdMajor { get; init; }
}
