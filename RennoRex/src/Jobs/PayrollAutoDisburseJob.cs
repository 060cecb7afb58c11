/*
 * Sweeps every payroll schedule with automatic disbursement on. For each school whose pay day
 * matches today's UTC date, it acts on the run for the pay date's year and month. An Approved run
 * is handed to the transfer service as a disbursement request. A Draft run not yet flagged is
 * flagged and saved, then the school is told by email, SMS, push and an activity entry. Errors are
 * caught per school and around the notifications, and a successful health record is written after
 * the loop.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Application.Payments;
using RalleTo.Application.Payroll;
using RalleTo.Application.PushNotifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;
using EvvoRix.Push;

namespace RennoRex.Jobs;

/// <summary>
/// Daily sweep over every school with AutoDisburseEnabled on. When today is the school's pay day,
/// the run for the current period is looked up: an Approved run gets a payroll disbursement
/// request queued, and a Draft run is marked as skipped once and the school is notified.
/// </summary>
public class PayrollAutoDisburseJob
{
    /// <summary>
    /// Actor recorded on disbursement requests and activity entries made by this job.
    /// </summary>
    private const string SystemActor = "system@renvovex.example";

    /// <summary>
    /// Indexed by month minus one, so month 3 maps to index 2, "March", and the label appends the
    /// year.
    /// </summary>
    private static readonly string[] MonthNames =
    {
        "January", "February", "March", "April", "May", "June",
        "July", "August", "September", "October", "November", "December"
    };

    private readonly IApplicationDbContext _db;
    private readonly ISchoolTransferService _transfers;
    private readonly IEmailSender _email;
    private readonly IPlatformSmsService _sms;
    private readonly IPushDeviceService _pushDevices;
    private readonly IPushSender _pushSender;
    private readonly IActivityLogger _activity;
    private readonly IConfiguration _config;
    private readonly ILogger<PayrollAutoDisburseJob> _logger;

    public PayrollAutoDisburseJob(
        IApplicationDbContext db,
        ISchoolTransferService transfers,
        IEmailSender email,
        IPlatformSmsService sms,
        IPushDeviceService pushDevices,
        IPushSender pushSender,
        IActivityLogger activity,
        IConfiguration config,
        ILogger<PayrollAutoDisburseJob> logger)
    {
        _db = db;
        _transfers = transfers;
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
        var today = DateOnly.FromDateTime(DateTimeOffset.UtcNow.Date);

        // Schedules are read without tracking, and the included School is only read for
        // notification details.
        var schedules = await _db.PayrollScheduleSettings
            .AsNoTracking()
            .Where(s => s.AutoDisburseEnabled)
            .Include(s => s.School)
            .ToListAsync(cancellationToken);

        foreach (var schedule in schedules)
        {
            // Catching per school lets the remaining schools run after one throws; the error is
            // logged, not rethrown.
            try
            {
                // A null result skips the school for today.
                var payDate = PayrollScheduleDates.FindExactMatch(today, schedule.PayDayOfMonth);
                if (payDate is null) continue;

                await ProcessSchoolAsync(schedule.SchoolId, schedule.School, payDate.Value, cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "PayrollAutoDisburseJob failed for school {SchoolId}", schedule.SchoolId);
            }
        }
        await WorkerHealthRecorder.RecordAsync(_db, "PayrollAutoDisburseJob", true, null, cancellationToken);
    }

    private async Task ProcessSchoolAsync(Guid schoolId, School school, DateOnly payDate, CancellationToken cancellationToken)
    {
        // The run is loaded with tracking so the skip flag set below is saved. If there is no run
        // for that period, nothing happens.
        var run = await _db.PayrollRuns
            .FirstOrDefaultAsync(r => r.SchoolId == schoolId && r.Year == payDate.Year && r.Month == payDate.Month, cancellationToken);
        if (run is null) return;

        if (run.Status == PayrollRunStatus.Approved)
        {
            var result = await _transfers.CreatePayrollDisbursementRequestAsync(schoolId, run.Id, SystemActor, null, cancellationToken);
            // A failed result is only logged, with its errors joined by "; ", and the run is left
            // unchanged.
            if (!result.Succeeded)
            {
                _logger.LogWarning("PayrollAutoDisburseJob for school {SchoolId} run {RunId} couldn't queue a disbursement request: {Errors}",
                    schoolId, run.Id, string.Join("; ", result.Errors));
            }
            return;
        }

        // Runs in any other status, and Draft runs already flagged, fall through with no action.
        if (run.Status == PayrollRunStatus.Draft && !run.AutoDisburseSkipped)
        {
            // One-shot per run - AutoDisburseSkipped is what stops this from re-firing
            // over the exact same unapproved run.
            run.AutoDisburseSkipped = true;
            run.UpdatedAt = DateTimeOffset.UtcNow;
            // The flag is saved before notifying, so a notification failure, which
            // NotifySkippedAsync swallows, cannot leave the run unflagged.
            await _db.SaveChangesAsync(cancellationToken);
            await NotifySkippedAsync(school, run.Id, payDate, cancellationToken);
        }
    }

    private async Task NotifySkippedAsync(School school, Guid payrollRunId, DateOnly payDate, CancellationToken cancellationToken)
    {
        var periodLabel = $"{MonthNames[payDate.Month - 1]} {payDate.Year}";
        var payrollUrl = SchoolUrlBuilder.Build(school.Slug, school.Domain, _config, "/app/payroll/runs");
        // All channels share one try block, so an exception in one skips every step after it. The
        // exception is logged and not rethrown.
        try
        {
            // Falls back to the general address only when the notification address is null. A
            // blank result skips the email.
            var email = school.NotificationEmail ?? school.Email;
            if (!string.IsNullOrWhiteSpace(email))
            {
                var html = SchoolEmails.PayrollAutoDisburseSkippedHtml(school.Name, periodLabel, payrollUrl);
                await _email.SendAsync(email, null, $"Payroll for {periodLabel} was not paid", html, cancellationToken);
            }

            var toPhone = school.NotificationPhone ?? school.Phone;
            if (!string.IsNullOrWhiteSpace(toPhone))
            {
                var message = $"Renvovex: {school.Name}'s {periodLabel} payroll was not approved in time, so it was not paid automatically. Approve and pay it from the Payroll Runs page.";
                await _sms.SendAsync(school.Id, new List<string> { toPhone }, message, "Payroll Not Paid", cancellationToken);
            }

            // Only active tokens for the school matching "payroll.manage" are targeted. Tokens
            // that SendAsync returns as invalid are deactivated.
            var tokens = await _pushDevices.GetActiveTokensForSchoolAsync(school.Id, "payroll.manage", cancellationToken);
            if (tokens.Count > 0)
            {
                var invalid = await _pushSender.SendAsync(tokens, "payroll_auto_disburse_skipped",
                    new Dictionary<string, string>
                    {
                        ["payrollRunId"] = payrollRunId.ToString(),
                        ["periodLabel"] = periodLabel,
                    }, cancellationToken);
                await _pushDevices.DeactivateTokensAsync(invalid, cancellationToken);
            }

            // Written last, so the entry exists only when the email, SMS and push steps did not
            // throw.
            await _activity.LogAsync(school.Id, SystemActor, "payroll_auto_disburse.skipped", $"skipped automatic payroll payment for {periodLabel} - the run was not approved in time", null, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed sending payroll auto-disburse-skipped notification for school {SchoolId}", school.Id);
        }
    }
}
