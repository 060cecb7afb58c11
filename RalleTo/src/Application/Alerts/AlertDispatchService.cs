/*
 * Loads an alert by id, works out its audience (every active parent, or every active school admin)
 * and sends it on the channels the alert enables. Contacts and push tokens are gathered first.
 * Push is then sent inline, while SMS and per-recipient emails are queued as Hangfire background
 * jobs. The alert is then saved as Sent with its recipient count and time. Any exception saves it
 * as Failed and is rethrown; because only Sent alerts are skipped, a Failed alert can be
 * dispatched again.
 */
using Hangfire;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Application.PushNotifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;
using EvvoRix.Push;

namespace RalleTo.Application.Alerts;

/// <summary>Delivers platform alerts by SMS, email and push.</summary>
public class AlertDispatchService : IAlertDispatchService
{
    private readonly IApplicationDbContext _db;
    private readonly IPushDeviceService _pushDevices;
    private readonly IPushSender _pushSender;
    private readonly IBackgroundJobClient _backgroundJobs;

    public AlertDispatchService(
        IApplicationDbContext db,
        IPushDeviceService pushDevices,
        IPushSender pushSender,
        IBackgroundJobClient backgroundJobs)
    {
        _db = db;
        _pushDevices = pushDevices;
        _pushSender = pushSender;
        _backgroundJobs = backgroundJobs;
    }

    public async Task DispatchAsync(Guid alertId, CancellationToken cancellationToken = default)
    {
        var alert = await _db.Alerts.FirstOrDefaultAsync(a => a.Id == alertId, cancellationToken);
        // A sent alert is never delivered twice; a failed one may be retried.
        if (alert is null || alert.DispatchStatus == AlertDispatchStatus.Sent)
        {
            return;
        }

        try
        {
            List<(string? Phone, string? Email, string Name)> recipients;
            // Starts empty so the variable is always assigned; it is only read when SendPush is
            // on.
            IReadOnlyList<string> tokens = [];
            if (alert.TargetType == AlertTargetType.Parent)
            {
                // Every active parent account, across every school.
                recipients = (await _db.Parents.AsNoTracking()
                        .Where(p => p.IsActive)
                        .Select(p => new { p.PhoneNumber, p.Email, p.Name })
                        .ToListAsync(cancellationToken))
                    .Select(p => ((string?)p.PhoneNumber, p.Email, p.Name))
                    .ToList();
                if (alert.SendPush)
                {
                    // Parent tokens come from the push-device service for all parents, not
                    // filtered by the recipient list built above.
                    tokens = await _pushDevices.GetActiveTokensForAllParentsAsync(cancellationToken);
                }
            }
            else
            {
                // The admins of every school.
                var admins = await _db.SchoolUsers.AsNoTracking()
                    .Where(u => u.IsActive && u.Role == SchoolUserRole.SchoolAdmin)
                    .Select(u => new { u.Id, u.PhoneNumber, u.Email, u.Name })
                    .ToListAsync(cancellationToken);
                recipients = admins.Select(u => (u.PhoneNumber, (string?)u.Email, u.Name)).ToList();
                if (alert.SendPush)
                {
                    // Admin ids are gathered in memory and passed to Contains, which EF Core
                    // translates into an IN list over SchoolUserId.
                    var adminIds = admins.Select(u => u.Id).ToList();
                    tokens = await _db.PushDevices
                        .Where(d => d.IsActive && d.SchoolUserId != null && adminIds.Contains(d.SchoolUserId.Value))
                        .Select(d => d.FcmToken)
                        .ToListAsync(cancellationToken);
                }
            }

            if (alert.SendPush)
            {
                await SendPushAsync(tokens, alert, cancellationToken);
            }

            // Two recipients sharing a number get one SMS.
            if (alert.SendSms)
            {
                // Trimming happens before Distinct, so " 0711" and "0711" count as one number;
                // null, empty and (after trimming) blank numbers are dropped.
                EnqueueSms(
                    recipients
                        .Select(r => r.Phone?.Trim())
                        .Where(p => !string.IsNullOrEmpty(p))
                        .Select(p => p!)
                        .Distinct()
                        .ToList(),
                    alert);
            }

            // Email isn't deduped: two recipients with the same address each get their own email
            // with their own name.
            if (alert.SendEmail)
            {
                foreach (var recipient in recipients.Where(r => !string.IsNullOrWhiteSpace(r.Email)))
                {
                    EnqueueEmail(recipient.Email!.Trim(), recipient.Name, alert);
                }
            }

            // Counts every recipient row, including those with no phone or email and duplicate
            // numbers, not the number of messages queued.
            alert.RecipientCount = recipients.Count;
            alert.DispatchStatus = AlertDispatchStatus.Sent;
            alert.SentAt = DateTimeOffset.UtcNow;
            await _db.SaveChangesAsync(cancellationToken);
        }
        catch
        {
            // Saved with CancellationToken.None so a cancelled dispatch still records the failure
            // before the exception goes back to the caller.
            alert.DispatchStatus = AlertDispatchStatus.Failed;
            await _db.SaveChangesAsync(CancellationToken.None);
            throw;
        }
    }

    /// <summary>
    /// Pushes the alert id, message and title as data to every token.
    /// <para>
    /// Tokens the sender reports back are deactivated.
    /// </para>
    /// </summary>
    private async Task SendPushAsync(
        IReadOnlyList<string> tokens,
        Alert alert,
        CancellationToken cancellationToken)
    {
        // No tokens means no send call and no deactivation call.
        if (tokens.Count == 0)
        {
            return;
        }

        var data = new Dictionary<string, string> { ["alertId"] = alert.Id.ToString(), ["message"] = alert.Message };
        // The title key is only present for titled alerts; receivers get just alertId and message
        // otherwise.
        if (alert.Title is not null)
        {
            data["title"] = alert.Title;
        }

        var retired = await _pushSender.SendAsync(tokens, "platform_alert", data, cancellationToken);

        await _pushDevices.DeactivateTokensAsync(retired, cancellationToken);
    }

    /// SMS goes to all numbers in one background job.
    private void EnqueueSms(List<string> phones, Alert alert)
    {
        // Every number was filtered out, so no job is queued.
        if (phones.Count == 0)
        {
            return;
        }

        // For example, title "Outage" and message "Back at 5" give "Outage: Back at 5"; an
        // untitled alert sends the message alone.
        var message = alert.Title is null ? alert.Message : $"{alert.Title}: {alert.Message}";
        // Hangfire serializes the phone list and message with the job, which runs later on its
        // own, hence CancellationToken.None instead of the dispatch token.
        _backgroundJobs.Enqueue<IPlatformSmsService>(sms =>
            sms.SendAsync(null, phones, message, "platform_alert", CancellationToken.None));
    }

    /// Email goes out one recipient at a time - each email carries its own name.
    private void EnqueueEmail(string email, string name, Alert alert)
    {
        var html = PlatformEmails.AlertHtml(name, alert.Title, alert.Message);
        // An untitled alert falls back to a fixed subject line.
        var subject = alert.Title ?? "A message from Renvovex";
        _backgroundJobs.Enqueue<IEmailSender>(sender =>
            sender.SendAsync(email, name, subject, html, CancellationToken.None, null));
    }
}
