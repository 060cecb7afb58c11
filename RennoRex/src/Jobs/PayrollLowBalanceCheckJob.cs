/*
 * Sends a single alert when a school's payroll disbursement balance drops below its configured
 * threshold, and re-arms the alert once the balance recovers. RunAsync loads each schedule that
 * has a threshold, along with its school, and passes each one to ProcessSchoolAsync.
 * ProcessSchoolAsync fetches the balance and uses the schedule's LowBalanceAlertSent flag as a
 * latch. Email, push and the activity entry therefore go out once per drop, not on every run.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Application.Payments;
using RalleTo.Application.PushNotifications;
using RalleTo.Domain.Entities;
using EvvoRix.Email;
using EvvoRix.Push;

namespace RennoRex.Jobs;

public class PayrollLowBalanceCheckJob
{
    /// <summary>
    /// Actor identity written into the activity log entries this job creates.
    /// </summary>
    private const string SystemActor = "system@scheduler.example";

    private readonly IApplicationDbContext _db;
    private readonly IHubtelFinanceService _finance;
    private readonly IEmailSender _email;
    private readonly IPushDeviceService _pushDevices;
    private readonly IPushSender _pushSender;
    private readonly IActivityLogger _activity;
    private readonly ILogger<PayrollLowBalanceCheckJob> _logger;

    public PayrollLowBalanceCheckJob(
        IApplicationDbContext db,
        IHubtelFinanceService finance,
        IEmailSender email,
        IPushDeviceService pushDevices,
        IPushSender pushSender,
        IActivityLogger activity,
        ILogger<PayrollLowBalanceCheckJob> logger)
    {
        _db = db;
        _finance = finance;
        _email = email;
        _pushDevices = pushDevices;
        _pushSender = pushSender;
        _activity = activity;
        _logger = logger;
    }

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        // Entities are loaded tracked, so the flag changes made in ProcessSchoolAsync are written
        // by SaveChangesAsync. Schedules without a threshold never alert.
        var schedules = await _db.PayrollScheduleSettings
            .Where(s => s.LowBalanceAlertThresholdMajor != null)
            .Include(s => s.School)
            .ToListAsync(cancellationToken);

        foreach (var schedule in schedules)
        {
            // A failure for one school is logged and the loop goes on. The flag is set only after
            // sending, so a school that throws mid-alert is tried again next run.
            try
            {
                await ProcessSchoolAsync(schedule, cancellationToken);
            }
            catch (System.Exception ex)
            {
                _logger.LogError(ex, "PayrollLowBalanceCheckJob failed for school {SchoolId}", schedule.SchoolId);
            }
        }

        // Health is recorded as successful once the loop ends, even if some schools failed.
        await WorkerHealthRecorder.RecordAsync(_db, "PayrollLowBalanceCheckJob", true, cancellationToken: cancellationToken);
    }

    private async Task ProcessSchoolAsync(PayrollScheduleSettings schedule, CancellationToken cancellationToken)
    {
        var balancesResult = await _finance.GetBalancesAsync(schedule.SchoolId, cancellationToken);
        // A failed lookup or a missing disbursement balance sends nothing and leaves the flag as
        // it is.
        if (!balancesResult.Succeeded || balancesResult.Data?.DisbursementBalanceMajor is not { } balance)
        {
            return;
        }

        var threshold = schedule.LowBalanceAlertThresholdMajor!.Value;
        var school = schedule.School;

        // With threshold 500, a balance of 420 and a clear flag sends the alert and sets the flag.
        // A balance of 410 on the next run matches neither branch. A balance of 500 or more clears
        // the flag, so a later drop alerts again. A balance equal to the threshold counts as
        // recovered.
        if (balance < threshold && !schedule.LowBalanceAlertSent)
        {
            // NotificationEmail is used unless it is null or whitespace. With no usable address,
            // the email is skipped but push and logging still happen.
            var email = string.IsNullOrWhiteSpace(school.NotificationEmail) ? school.Email : school.NotificationEmail;
            if (!string.IsNullOrWhiteSpace(email))
            {
                var html = SchoolEmails.PayrollLowBalanceHtml(school.Name, balance, threshold);
                await _email.SendAsync(email, school.Name, $"{school.Name}'s payroll disbursement balance is low", html, cancellationToken);
            }

            // Only devices registered for the school under payroll.disburse are notified, and
            // tokens the sender reports as invalid are deactivated.
            var tokens = await _pushDevices.GetActiveTokensForSchoolAsync(school.Id, "payroll.disburse", cancellationToken);
            if (tokens.Count > 0)
            {
                var invalidTokens = await _pushSender.SendAsync(tokens, "payroll_low_balance", new Dictionary<string, string>
                {
                    ["balanceMajor"] = balance.ToString("0.00"),
                    ["thresholdMajor"] = threshold.ToString("0.00")
                }, cancellationToken);
                await _pushDevices.DeactivateTokensAsync(invalidTokens, cancellationToken);
            }

            await _activity.LogAsync(school.Id, SystemActor,
                "payroll_low_balance_alert.sent",
                $"payroll disbursement balance dropped to GHS {balance:0.00}, below the GHS {threshold:0.00} alert threshold",
                cancellationToken: cancellationToken);

            schedule.LowBalanceAlertSent = true;
            schedule.UpdatedAt = System.DateTimeOffset.UtcNow;
            await _db.SaveChangesAsync(cancellationToken);
        }
        else if (balance >= threshold && schedule.LowBalanceAlertSent)
        {
            schedule.LowBalanceAlertSent = false;
            schedule.UpdatedAt = System.DateTimeOffset.UtcNow;
            await _db.SaveChangesAsync(cancellationToken);
        }
    }
}
