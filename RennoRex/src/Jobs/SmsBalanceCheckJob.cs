using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Application.PlatformNotifications;
using EvvoRix.Email;
using EvvoRix.Sms;

namespace RennoRex.Jobs;

/// <summary>
/// Polls the Arkesel SMS account balance and raises a low-balance platform notification when it
/// is at or below <see cref="LowBalanceThreshold"/> (20 credits).
///
/// DEDUPE: the notification carries a per-provider, per-day (UTC) dedupe key. If a notification
/// with that key already existed before this run, the platform admin is not messaged again; otherwise
/// the admin is also alerted by SMS and email, so there is at most one direct alert per provider per day.
/// </summary>
public class SmsBalanceCheckJob
{
    const int LowBalanceThreshold = 20;

    private readonly ArkeselService _arkesel;
    private readonly IPlatformSmsService _sms;
    private readonly IEmailSender _email;
    private readonly IPlatformNotifier _notifier;
    private readonly IApplicationDbContext _db;
    private readonly IConfiguration _configuration;
    private readonly ILogger<SmsBalanceCheckJob> _logger;

    public SmsBalanceCheckJob(
        ArkeselService arkesel,
        IPlatformSmsService sms,
        IEmailSender email,
        IPlatformNotifier notifier,
        IApplicationDbContext db,
        IConfiguration configuration,
        ILogger<SmsBalanceCheckJob> logger)
    {
        _arkesel = arkesel;
        _sms = sms;
        _email = email;
        _notifier = notifier;
        _db = db;
        _configuration = configuration;
        _logger = logger;
    }

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        try
        {
            var arkeselBalance = await _arkesel.GetBalanceAsync(cancellationToken);
            await CheckProviderAsync("Arkesel", arkeselBalance, cancellationToken);

            await WorkerHealthRecorder.RecordAsync(_db, "SmsBalanceCheck", true, cancellationToken: cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SMS balance check job run failed.");
            await WorkerHealthRecorder.RecordAsync(_db, "SmsBalanceCheck", false, ex.Message, cancellationToken);
            // The exception is rethrown after the failure is recorded, so the scheduler sees the
            // run as failed.
            throw;
        }
    }

    private async Task CheckProviderAsync(string provider, int? balance, CancellationToken cancellationToken)
    {
        // A null balance means it could not be read, so no alert is raised. The threshold is
        // inclusive, so 20 credits alerts and 21 does not.
        if (balance is null or > LowBalanceThreshold)
            return;

        var dedupeKey = $"sms-balance-low:{provider}:{DateTimeOffset.UtcNow:yyyy-MM-dd}";
        // This lookup must run before NotifyAsync. Afterwards the key would exist, and the direct
        // SMS and email would never be sent.
        var alreadyAlertedToday = await _db.PlatformNotifications
            .AnyAsync(n => n.DedupeKey == dedupeKey, cancellationToken);

        // The platform notification is posted on every low run. Any repeat within the day is left
        // to the notifier's dedupe key.
        await _notifier.NotifyAsync(
            kind: "sms.balance-low",
            title: $"{provider} SMS balance is low",
            message: $"{provider} has {balance} credits remaining.",
            dedupeKey: dedupeKey,
            cancellationToken: cancellationToken);

        if (alreadyAlertedToday)
            return;

        // A missing or blank setting silently skips that channel. Either channel can be sent
        // without the other.
        var adminEmail = _configuration["RenvovexDev:PlatformAdminEmail"];
        var adminPhone = _configuration["RenvovexDev:PlatformAdminPhone"];

        if (!string.IsNullOrWhiteSpace(adminPhone))
        {
            await _sms.SendAsync(
                schoolId: null,
                phone: [adminPhone],
                message: $"Renvovex alert: {provider} SMS balance is low ({balance} credits left).",
                messageType: "Platform Low SMS Balance Alert",
                cancellationToken: cancellationToken);
        }

        if (!string.IsNullOrWhiteSpace(adminEmail))
        {
            // The value is not null here, because the null case returned earlier.
            var html = PlatformEmails.LowSmsBalanceAlertHtml(provider, balance!.Value);
            await _email.SendAsync(adminEmail, "Platform Admin", "Low SMS balance: " + provider, html, cancellationToken);
        }
    }
}
