using Hangfire;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using RalleTo.Domain.Interfaces;
using EvvoRix.PhoneNumbers;
using EvvoRix.UploadedFiles;
using RalleTo.Infrastructure.Persistence;
using EvvoRix.WhatsApp;
using ParentEntity = RalleTo.Domain.Entities.Parent;

namespace RalleTo.Application.Announcements;

public partial class AnnouncementService : IAnnouncementService
{
    public async Task<int> SendSmsToSchoolRecipientsAsync(
        Guid schoolId,
        Announcement a,
        CancellationToken cancellationToken = default)
    {
        var recipients = await RecipientStudentsQuery(schoolId, a).Select(s => new RecipientContact(
                s.Id,
                s.FirstName,
                s.LastName,
                s.EmergencyName,
                s.EmergencyNumber))
            .ToListAsync(cancellationToken);

        if (recipients.Count == 0)
            return 0;

        // The school name is read only after confirming there are recipients. If no school row
        // matches, it is null and appears as an empty prefix in the message.
        var schoolName = await _db.Schools
            .Where(s => s.Id == schoolId)
            .Select(s => s.Name)
            .FirstOrDefaultAsync(cancellationToken);

        foreach (var r in recipients)
        {
            if (string.IsNullOrWhiteSpace(r.EmergencyNumber)) continue;

            var message = $"{schoolName}: Hello {r.EmergencyName}, your ward {r.FirstName} {r.LastName}: {a.Title} - {a.Body}";
            // Hangfire serializes the call's arguments when it is enqueued, so each job carries
            // its own number and message. CancellationToken.None is passed because the request's
            // token has no meaning once the job runs later.
            _backgroundJobs.Enqueue<ISchoolSmsService>(sms => sms.SendAsync(schoolId, r.EmergencyNumber, message, a.Title, CancellationToken.None));
        }

        // This counts every targeted student, including those skipped for having no emergency
        // number, so it can be higher than the number of jobs queued.
        return recipients.Count;
    }

    public async Task<int> SendWhatsAppToSchoolRecipientsAsync(
        Guid schoolId,
        Announcement a,
        CancellationToken cancellationToken = default)
    {
        var students = await RecipientStudentsQuery(schoolId, a).Select(s => new StudentWhatsAppContact(
                s.Id,
                s.FirstName,
                s.LastName,
                s.WhatsAppNumber))
            .ToListAsync(cancellationToken);

        if (students.Count == 0)
            return 0;

        var schoolName = await _db.Schools
            .Where(s => s.Id == schoolId)
            .Select(s => s.Name)
            .FirstOrDefaultAsync(cancellationToken);

        var queued = 0;

        foreach (var s in students)
        {
            if (string.IsNullOrWhiteSpace(s.WhatsAppNumber)) continue;

            var message = $"{schoolName}: Your ward {s.FirstName} {s.LastName}: {a.Title} - {a.Body}";
            // Stored numbers are converted to international format before they are sent.
            var to = GhanaPhoneNumber.ToInternational(s.WhatsAppNumber);
            _backgroundJobs.Enqueue<IWhatsAppService>(w => w.SendTemplateAsync(
                to,
                _whatsAppSettings.AnnouncementTemplateName,
                _whatsAppSettings.AnnouncementTemplateLanguage,
                new[] { message },
                CancellationToken.None));
            queued++;
        }

        // Unlike the SMS path, this counts only the jobs actually queued.
        return queued;
    }
}
