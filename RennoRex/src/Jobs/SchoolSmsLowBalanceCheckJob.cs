using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Application.PushNotifications;
using RalleTo.Domain.Entities;
using EvvoRix.Email;
using EvvoRix.Push;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace RennoRex.Jobs;

/// <summary>
/// Recurring check for schools whose SMS balance has dropped below their
/// configured low-balance alert threshold. Fires a dedicated alert once per dip
/// (`SmsLowBalanceAlertSent` latches it so continued sends below the threshold
/// do not re-fire), notifies the school by both in-app push and email, and
/// resets the latch once the balance recovers.
/// </summary>
public class SchoolSmsLowBalanceCheckJob
{
    /// <summary>
    /// Actor recorded in the activity log for alerts this job raises, since no user triggers them.
    /// </summary>
    private const string SystemActor = "system@platform.example";

    private readonly IApplicationDbContext _db;
    private readonly IEmailSender _email;
    private readonly IPushDeviceService _pushDevices;
    private readonly IPushSender _pushSender;
    private readonly IActivityLogger _activity;
    private readonly ILogger<SchoolSmsLowBalanceCheckJob> _logger;

    public SchoolSmsLowBalanceCheckJob(
        IApplicationDbContext db,
        IEmailSender email,
        IPushDeviceService pushDevices,
        IPushSender pushSender,
        IActivityLogger activity,
        ILogger<SchoolSmsLowBalanceCheckJob> logger)
    {
        _db = db;
        _email = email;
        _pushDevices = pushDevices;
        _pushSender = pushSender;
        _activity = activity;
        _logger = logger;
    }

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        // Only schools that have opted into the per-school threshold participate; a
        // null threshold means low-balance alerts are off for that school.
        var schools = await _db.Schools
            .Where(s => s.SmsLowBalanceAlertThreshold != null)
            .ToListAsync(cancellationToken);

        foreach (var school in schools)
        {
            try
            {
                // A failure for one school is logged and the loop continues; that school's latch
                // stays unset, so it is retried on the next run.
                await ProcessSchoolAsync(school, cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SchoolSmsLowBalanceCheckJob failed for school {SchoolId}", school.Id);
            }
        }

        await WorkerHealthRecorder.RecordAsync(
            _db, "SchoolSmsLowBalanceCheckJob", succeeded: true, cancellationToken: cancellationToken);
    }

    private async Task ProcessSchoolAsync(School school, CancellationToken cancellationToken)
    {
        // Safe to force because the query only loaded schools with a non-null threshold.
        var threshold = school.SmsLowBalanceAlertThreshold!.Value;
        var balance = school.SchoolSMSBalance;

        // The comparison is strict: a balance equal to the threshold counts as recovered, for
        // example 100 with threshold 100 raises no alert.
        if (balance < threshold && !school.SmsLowBalanceAlertSent)
        {
            // Email goes to NotificationEmail when set, otherwise to the school's main email; with
            // neither, only push is attempted.
            var recipientEmail = string.IsNullOrWhiteSpace(school.NotificationEmail)
                ? school.Email
                : school.NotificationEmail;
            if (!string.IsNullOrWhiteSpace(recipientEmail))
            {
                var html = SchoolEmails.SmsLowBalanceHtml(school.Name, balance, threshold);
                await _email.SendAsync(
                    recipientEmail, school.Name,
                    $"{school.Name}'s SMS balance is low", html, cancellationToken);
            }

            // Push goes only to active devices registered under "school.manage" for this school.
            var tokens = await _pushDevices.GetActiveTokensForSchoolAsync(
                school.Id, "school.manage", cancellationToken);
            if (tokens.Count > 0)
            {
                var invalidTokens = await _pushSender.SendAsync(
                    tokens,
                    "sms_low_balance",
                    new Dictionary<string, string>
                    {
                        ["balance"] = balance.ToString(),
                        ["threshold"] = threshold.ToString()
                    },
                    cancellationToken);
                // Tokens the push sender reports as invalid are deactivated, so later alerts skip
                // them.
                await _pushDevices.DeactivateTokensAsync(invalidTokens, cancellationToken);
            }

            await _activity.LogAsync(
                school.Id,
                SystemActor,
                "sms_low_balance_alert.sent",
                $"SMS balance dropped to {balance} credits, below the {threshold}-credit alert threshold",
                cancellationToken: cancellationToken);

            // The latch is saved only after email, push and activity log; if any of them throws,
            // it stays unset and the alert fires again next run, possibly repeating sends that
            // already went out.
            school.SmsLowBalanceAlertSent = true;
            school.UpdatedAt = DateTimeOffset.UtcNow;
            await _db.SaveChangesAsync(cancellationToken);
        }
        else if (balance >= threshold && school.SmsLowBalanceAlertSent)
        {
            // Recovered (a top-up or refund pushed the balance back up) — reset the
            // latch so a later dip fires a fresh alert.
            school.SmsLowBalanceAlertSent = false;
            school.UpdatedAt = DateTimeOffset.UtcNow;
            await _db.SaveChangesAsync(cancellationToken);
        }
    }
}
