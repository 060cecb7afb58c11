/*
 * Reminds schools with automatic disbursement to approve their payroll before pay day. For each
 * schedule whose pay day matches today, ProcessSchoolAsync finds or creates the draft payroll run
 * for the pay month. It then sends email, SMS and push reminders while that run is still a draft.
 * LastReminderSentAt on the run limits reminders to one per UTC day, and each school's failures
 * are logged without stopping the others.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Application.Payroll;
using RalleTo.Application.PushNotifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;
using EvvoRix.Push;

namespace RennoRex.Jobs;

public class PayrollReminderJob
{
    private const string SystemActor = "system@scheduler.example";
    /// <summary>
    /// Indexed by Month - 1, so month 3 gives index 2 and the label "March".
    /// </summary>
    private static readonly string[] MonthNames =
    {
        "January", "February", "March", "April", "May", "June",
        "July", "August", "September", "October", "November", "December"
    };

    private readonly IApplicationDbContext _db;
    private readonly IPayrollRunService _runs;
    private readonly IEmailSender _email;
    private readonly IPlatformSmsService _sms;
    private readonly IPushDeviceService _pushDevices;
    private readonly IPushSender _pushSender;
    private readonly IActivityLogger _activity;
    private readonly Microsoft.Extensions.Configuration.IConfiguration _config;
    private readonly ILogger<PayrollReminderJob> _logger;

    public PayrollReminderJob(
        IApplicationDbContext db,
        IPayrollRunService runs,
        IEmailSender email,
        IPlatformSmsService sms,
        IPushDeviceService pushDevices,
        IPushSender pushSender,
        IActivityLogger activity,
        Microsoft.Extensions.Configuration.IConfiguration config,
        ILogger<PayrollReminderJob> logger)
    {
        _db = db;
        _runs = runs;
        _email = email;
        _sms = sms;
        _pushDevices = pushDevices;
        _pushSender = pushSender;
        _activity = activity;
        _config = config;
        _logger = logger;
    }

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        // Today's UTC date drives both the schedule match and the daily reminder limit.
        var today = DateOnly.FromDateTime(System.DateTimeOffset.UtcNow.Date);

        // Read without tracking because schedules are not modified here. Only schools with
        // automatic disbursement are considered.
        var schedules = await _db.PayrollScheduleSettings.AsNoTracking()
            .Where(s => s.AutoDisburseEnabled)
            .Include(s => s.School)
            .ToListAsync(cancellationToken);

        foreach (var schedule in schedules)
        {
            try
            {
                // A null result skips the school. Otherwise the value is the pay date, which sets
                // the run's year and month.
                var match = PayrollScheduleDates.FindMatchingWindow(today, schedule.PayDayOfMonth, schedule.ReminderLeadDays);
                if (match is null)
                {
                    continue;
                }

                await ProcessSchoolAsync(schedule.SchoolId, schedule.School, match.Value, today, cancellationToken);
            }
            catch (System.Exception ex)
            {
                _logger.LogError(ex, "PayrollReminderJob failed for school {SchoolId}", schedule.SchoolId);
            }
        }

        await WorkerHealthRecorder.RecordAsync(_db, "PayrollReminderJob", true, cancellationToken: cancellationToken);
    }

    private async Task ProcessSchoolAsync(System.Guid schoolId, School school, System.DateOnly payDate, System.DateOnly today, CancellationToken cancellationToken)
    {
        // Runs are keyed by school, year and month, so an existing run for the pay month is
        // reused. The run is tracked so that LastReminderSentAt is saved later.
        var run = await _db.PayrollRuns.FirstOrDefaultAsync(r =>
            r.SchoolId == schoolId && r.Year == payDate.Year && r.Month == payDate.Month,
            cancellationToken);

        if (run is null)
        {
            // A missing run is created as a draft. If creation fails, the school gets no reminder
            // this run. The re-read with FirstAsync throws if the row is still absent, and the
            // caller's catch logs that.
            var createResult = await _runs.CreateDraftAsync(schoolId, new CreatePayrollRunRequest
            {
                Year = payDate.Year,
                Month = payDate.Month,
                PayDate = payDate
            }, "Scheduled payroll job", cancellationToken);

            if (!createResult.Succeeded)
            {
                return;
            }

            run = await _db.PayrollRuns.FirstAsync(r =>
                r.SchoolId == schoolId && r.Year == payDate.Year && r.Month == payDate.Month,
                cancellationToken);
        }

        // Only drafts need approval, so runs in any other status get no reminder.
        if (run.Status != PayrollRunStatus.Draft)
        {
            return;
        }

        // At most one reminder per UTC calendar day per run. A null timestamp never matches, so
        // the first reminder always goes out.
        if (run.LastReminderSentAt?.Date == System.DateTimeOffset.UtcNow.Date)
        {
            return;
        }

        var periodLabel = $"{MonthNames[payDate.Month - 1]} {payDate.Year}";
        var platformUrl = SchoolUrlBuilder.Build(school.Slug, school.Domain, _config, "/app/payroll/runs");

        try
        {
            // Notification contacts are preferred. The school's main email and phone are used only
            // when those are null.
            var email = school.NotificationEmail ?? school.Email;
            var toPhone = school.NotificationPhone ?? school.Phone;

            if (!string.IsNullOrWhiteSpace(email))
            {
                var html = SchoolEmails.PayrollApprovalReminderHtml(school.Name, periodLabel, payDate, platformUrl);
                await _email.SendAsync(email, null, $"Approve payroll for {periodLabel}", html, cancellationToken);
            }

            if (!string.IsNullOrWhiteSpace(toPhone))
            {
                var body = $"Renvovex: {school.Name}'s {periodLabel} payroll needs approval before payday ({payDate:MMM d}) or it will not be paid automatically.";
                await _sms.SendAsync(schoolId, new List<string> { toPhone }, body, "Payroll Approval Reminder", cancellationToken);
            }

            // Push goes to devices registered under payroll.manage, and tokens the sender returns
            // as invalid are deactivated. The pay date is sent in round-trip format, which is
            // yyyy-MM-dd for a DateOnly.
            var tokens = await _pushDevices.GetActiveTokensForSchoolAsync(schoolId, "payroll.manage", cancellationToken);
            if (tokens.Count > 0)
            {
                var invalidTokens = await _pushSender.SendAsync(tokens, "payroll_approval_reminder", new Dictionary<string, string>
                {
                    ["payrollRunId"] = run.Id.ToString(),
                    ["periodLabel"] = periodLabel,
                    ["payDate"] = payDate.ToString("O")
                }, cancellationToken);
                await _pushDevices.DeactivateTokensAsync(invalidTokens, cancellationToken);
            }

            await _activity.LogAsync(schoolId, SystemActor,
                "payroll_approval_reminder.sent",
                $"reminded the school to approve payroll for {periodLabel} before payday ({payDate:MMM d})",
                cancellationToken: cancellationToken);
        }
        catch (System.Exception ex)
        {
            // Delivery failures are logged, not rethrown. The timestamp below is still stamped, so
            // the reminder is not retried the same day.
            _logger.LogError(ex, "Failed sending payroll approval reminder for school {SchoolId}", schoolId);
        }

        run.LastReminderSentAt = System.DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
    }
}
