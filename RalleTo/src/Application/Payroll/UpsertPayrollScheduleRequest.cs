/*
 * Holds the editable schedule fields; the settings service checks pay day 1 to 28 and lead days 0
 * to 14 before saving.
 */
namespace RalleTo.Application.Payroll;

public record UpsertPayrollScheduleRequest
{
    public int PayDayOfMonth { get; init; }
    public int ReminderLeadDays { get; init; }
    public decimal? LowBalanceAlertThresholdMajor { get; init; }
}
