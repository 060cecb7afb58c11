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
        var alert = await _db.Alerts.FirstOrDefaultAsync(a => a.Id == alertId, cancellationToken)
                    ?? throw new KeyNotFoundException("Alert not found.");

        // Only Pending or Failed alerts are sent, so a repeated or concurrent job for a Sending or
        // Sent alert does nothing; Failed allows a retry.
        if (alert.Status is not (AlertStatus.Pending or AlertStatus.Failed))
        {
            return;
        }

        // Saved before any delivery so other runs see Sending and skip the alert.
        alert.Status = AlertStatus.Sending;
        alert.FailureReason = null;
        await _db.SaveChangesAsync(cancellationToken);

        // Everyone the alert reaches, deduped by user. If staff are chosen too,
        // school-wide still wins - they're already covered by the whole school.
        // When it's just a few people, exactly those people get it.
        var recipients = new Dictionary<Guid, (string? Phone, string? Email, string Name, Guid SchoolId)>();

        async Task AddParentsOfAsync(List<Guid> studentIds)
        {
            if (studentIds.Count == 0)
            {
                return;
            }

            var parents = await _db.ParentStudentLinks.AsNoTracking()
                .Include(l => l.ParentProfile).ThenInclude(p => p.User)
                .Where(l => studentIds.Contains(l.StudentId))
                .ToListAsync(cancellationToken);

            foreach (var parent in parents
                         .Where(p => p.ParentProfile?.User != null )
                         .GroupBy(p => p.ParentProfile!.User!.Id)
                         .Select(g => g.First().ParentProfile!.User!))
            {
                // A parent linked to several listed children is added once; the group keeps the
                // first link's user.
                recipients[parent.Id] = (parent.PhoneNumber, parent.Email, $"{parent.FirstName} {parent.LastName}".Trim(), parent.SchoolId ?? alert.SchoolId);
            }
        }

        async Task AddStaffAsync(List<Guid> userIds)
        {
            if (userIds.Count == 0)
            {
                return;
            }

            var staff = await _db.Users.AsNoTracking()
                .Where(u => userIds.Contains(u.Id) && u.IsActive)
                .ToListAsync(cancellationToken);
            foreach (var user in staff)
            {
                // A school admin's page and Inbox are for their own school only,
                // so an alert never reaches one from another school - not even by
                // being pushed at them explicitly. Parents can hold children at
                // several schools, so their school isn't checked.
                if (user.Role is UserRole.SchoolAdmin or UserRole.Teacher
                    && user.SchoolId != alert.SchoolId)
                {
                    continue;
                }

                recipients[user.Id] = (user.PhoneNumber, user.Email,
                    user.FullName?.Trim() is { Length: > 0 } name
                        ? name
                        : user.Role switch
                        {
                            UserRole.SchoolAdmin => "School admin",
                            UserRole.Parent => "Parent",
                            UserRole.Teacher => "Teacher",
                            _ => "Staff"
                        },
                    user.SchoolId ?? alert.SchoolId);
            }
        }

        // A school-wide alert ignores the student, staff and class lists altogether.
        if (alert.Audience == AlertAudience.School)
        {
            var data = await _db.Users.AsNoTracking()
                .Where(u => u.SchoolId == alert.SchoolId && u.IsActive)
                .Select(u => new { u.Id, u.PhoneNumber, u.Email, u.FullName, u.Role })
                .ToListAsync(cancellationToken);

            foreach (var row in data)
            {
                // Whole-school rows take the alert's school and fall back to the role name when
                // there is no full name.
                recipients[row.Id] = (row.PhoneNumber, row.Email, row.FullName ?? row.Role.ToString(), alert.SchoolId);
            }
        }
        else
        {
            // Parents of specific children - straight from the links.
            if (alert.StudentIds is { Count: > 0 })
            {
                await AddParentsOfAsync(alert.StudentIds.ToList());
            }

            // Staff, picked one by one.
            if (alert.StaffUserIds is { Count: > 0 })
            {
                await AddStaffAsync(alert.StaffUserIds.ToList());
            }

            // Parents of a whole class - the children first, then their parents.
            if (alert.ClassRoomIds is { Count: > 0 })
            {
                // Students without a current class are skipped; their parents only get the alert
                // if their child is listed directly.
                var classStudentIds = await _db.Students.AsNoTracking()
                    .Where(s => s.CurrentClassId != null && alert.ClassRoomIds.Contains(s.CurrentClassId.Value))
                    .Select(s => s.Id)
                    .ToListAsync(cancellationToken);
                await AddParentsOfAsync(classStudentIds);
            }
        }

        // Keys are unique user ids, so each user gets at most one log, one token and one email,
        // however many lists name them.
        var userIds = recipients.Keys.ToList();
        // One active platform push token per recipient.
        var platformTokens = (await _db.PushDeviceTokens.AsNoTracking()
                .Where(p => p.IsActive
                            && p.SessionKind == PushSessionKind.Platform
                            && p.UserId != null
                            && userIds.Contains(p.UserId.Value))
                .Select(p => new { p.UserId, p.Token })
                .ToListAsync(cancellationToken))
            .GroupBy(p => p.UserId!.Value)
            .ToDictionary(
                g => g.Key,
                g => g.OrderByDescending(p => p.Token.Length).Select(p => p.Token).First());

        var tokens = platformTokens.Values.ToList();

        List<DeliveryLog> logs;
        if (recipients.Count == 0)
        {
            logs = new List<DeliveryLog>();
        }
        else
        {
            logs = recipients.Select(r => new DeliveryLog
            {
                Id = Guid.NewGuid(),
                CreatedAtUtc = DateTime.UtcNow,
                SchoolId = r.Value.SchoolId,
                AlertId = alert.Id,
                CorrelationId = $"{DeliveryCorrelations.AnnouncementPrefix}{alert.Id}:{r.Key}",
                RecipientUserId = r.Key,
                RecipientPhoneNumber = r.Value.Phone,
                RecipientEmail = r.Value.Email,
                RecipientName = r.Value.Name,
                Status = DeliveryStatus.Pending,
            }).ToList();
        }

        // Logs are saved before anything is sent, so each recipient has a Pending row even if
        // sending fails partway.
        await _db.DeliveryLogs.AddRangeAsync(logs, cancellationToken);
        await _db.SaveChangesAsync(cancellationToken);

        await SendPushAsync(tokens, alert, cancellationToken);

        // Numbers are normalised before deduping, so two users sharing a number get one SMS;
        // numbers that don't normalise are dropped.
        EnqueueSms(
            recipients.Values
                .Select(r => PhoneNumber.NormalizeGhana(r.Phone))
                .Where(p => p != null)
                .Distinct()
                .ToList()!,
            alert);

        // Unlike SMS, email isn't deduped: two users with the same address each get their own
        // email with their own name.
        foreach (var mail in recipients.Values.Where(r => !string.IsNullOrWhiteSpace(r.Email)))
        {
            EnqueueEmail(mail.Email!, mail.Name, alert);
        }

        // Sent means the push went out and SMS and email were queued, not that they were
        // delivered.
        alert.Status = AlertStatus.Sent;
        alert.SentAtUtc = DateTime.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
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
        if (tokens.Count == 0)
        {
            return;
        }

        var data = new Dictionary<string, string> { ["alertId"] = alert.Id.ToString(), ["message"] = alert.Message };
        if (alert.Title is not null)
        {
            data["title"] = alert.Title;
        }

        // The sender returns tokens it rejects; these are deactivated so later alerts don't pick
        // them.
        var retired = await _pushSender.SendAsync(tokens, "platform_alert", data, cancellationToken);

        await _pushDevices.DeactivateTokensAsync(retired, cancellationToken);
    }

    /// SMS goes to all numbers in one background job.
    private void EnqueueSms(List<string> phones, Alert alert)
    {
        if (phones.Count == 0)
        {
            return;
        }

        // With a title, the SMS reads "Title: Message"; without one, just the message.
        var message = alert.Title is null ? alert.Message : $"{alert.Title}: {alert.Message}";
        // Hangfire stores the phone list and message with the job, so the job runs on this
        // snapshot of them.
        _backgroundJobs.Enqueue<IPlatformSmsService>(sms =>
            sms.SendAsync(null, phones, message, "platform_alert", CancellationToken.None));
    }

    /// Email goes out one recipient at a time - each email carries its own name.
    private void EnqueueEmail(string email, string name, Alert alert)
    {
        var html = PlatformEmails.AlertHtml(name, alert.Title, alert.Message);
        // Alerts without a title get a fixed subject line.
        var subject = alert.Title ?? "A message from Renvovex";
        _backgroundJobs.Enqueue<IEmailSender>(sender =>
            sender.SendAsync(email, name, subject, html, CancellationToken.None, null));
    }
}
