using Hangfire;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;
using EvvoRix.PhoneNumbers;
using EvvoRix.WhatsApp;

namespace RalleTo.Application.Announcements;

public partial class AnnouncementService : IAnnouncementService
{
    private async Task<int> SendStaffSmsAsync(
        Guid schoolId,
        Announcement announcement,
        CancellationToken cancellationToken)
    {
        var recipients = await RecipientStaffQuery(schoolId, announcement)
            .Select(s => new StaffContact(s.Id, s.FirstName, s.PhoneNumber))
            .ToListAsync(cancellationToken);

        // Returning early skips the school-name lookup when no staff match.
        if (recipients.Count == 0)
            return 0;

        // If no school row matches, schoolName is null and the message starts with an empty
        // prefix.
        var schoolName = await _db.Schools
            .Where(s => s.Id == schoolId)
            .Select(s => s.Name)
            .FirstOrDefaultAsync(cancellationToken);

        foreach (var recipient in recipients)
        {
            // Staff without a phone number get no job.
            if (string.IsNullOrWhiteSpace(recipient.PhoneNumber))
                continue;

            var message = $"{schoolName}: Hello {recipient.FirstName}, {announcement.Title} - {announcement.Body}";
            // Hangfire stores the call's arguments when the job is queued, so the message is fixed
            // now. CancellationToken.None is passed because the request's token no longer applies
            // when the job runs later.
            _backgroundJobs.Enqueue<ISchoolSmsService>(sms => sms.SendAsync(schoolId, recipient.PhoneNumber!, message, announcement.Title, CancellationToken.None));
        }

        return recipients.Count;
    }

    private async Task<int> SendStaffWhatsAppAsync(
        Guid schoolId,
        Announcement announcement,
        CancellationToken cancellationToken)
    {
        var recipients = await RecipientStaffQuery(schoolId, announcement)
            .Select(s => new StaffWhatsAppContact(s.Id, s.FirstName, s.WhatsAppNumber))
            .ToListAsync(cancellationToken);

        if (recipients.Count == 0)
            return 0;

        var schoolName = await _db.Schools
            .Where(s => s.Id == schoolId)
            .Select(s => s.Name)
            .FirstOrDefaultAsync(cancellationToken);

        var enqueued = 0;

        foreach (var recipient in recipients)
        {
            if (string.IsNullOrWhiteSpace(recipient.WhatsAppNumber))
                continue;

            var message = $"{schoolName}: Hello {recipient.FirstName}, {announcement.Title} - {announcement.Body}";
            // WhatsApp numbers are converted to international form before queuing.
            var to = GhanaPhoneNumber.ToInternational(recipient.WhatsAppNumber);
            // The whole greeting goes in as the template's single parameter, using the configured
            // template name and language.
            _backgroundJobs.Enqueue<IWhatsAppService>(w => w.SendTemplateAsync(
                to,
                _whatsAppSettings.AnnouncementTemplateName,
                _whatsAppSettings.AnnouncementTemplateLanguage,
                new[] { message },
                CancellationToken.None));

            // Only queued messages are counted, so staff skipped for lacking a number are not
            // included.
            enqueued++;
        }

        return enqueued;
    }
}
