using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using EvvoRix.WhatsApp;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using Calsario.Hubtel.Models.SMS;

namespace RalleTo.Application.Announcements;

public partial class AnnouncementService : IAnnouncementService
{
    /// <summary>
    /// These are the recipient rules for student targets. AllStudents and ClassRoom include only
    /// active students of the school. SpecificStudents matches by id within the school, and a null
    /// id list matches nobody. Any other target type yields an empty query.
    /// </summary>
    private IQueryable<Student> RecipientStudentsQuery(
        Guid schoolId,
        AnnouncementTargetType targetType,
        Guid? classRoomId,
        List<Guid> studentIds) =>
        targetType switch
        {
            AnnouncementTargetType.AllStudents => _db.Students.AsNoTracking()
                .Where(s => s.SchoolId == schoolId && s.Status == StudentStatus.Active),
            AnnouncementTargetType.ClassRoom => _db.Students.AsNoTracking()
                .Where(s => s.SchoolId == schoolId && s.Status == StudentStatus.Active &&
                            s.CurrentClassId == classRoomId),
            AnnouncementTargetType.SpecificStudents => _db.Students.AsNoTracking()
                .Where(s => s.SchoolId == schoolId && (studentIds ?? new List<Guid>()).Contains(s.Id)),
            _ => _db.Students.AsNoTracking().Where(s => false)
        };

    private IQueryable<Staff> RecipientStaffQuery(Guid schoolId, Announcement a) =>
        RecipientStaffQuery(schoolId, a.StaffIds);

    /// <summary>
    /// Only active staff of the school whose ids are listed are included. A null list matches
    /// nobody.
    /// </summary>
    private IQueryable<Staff> RecipientStaffQuery(Guid schoolId, List<Guid> staffIds) =>
        _db.Staff.AsNoTracking()
            .Where(s => s.SchoolId == schoolId && s.Status == StaffStatus.Active &&
                        (staffIds ?? new List<Guid>()).Contains(s.Id));

    private async Task<int> ResolveRecipientCountAsync(Guid schoolId, Announcement a, CancellationToken cancellationToken) =>
        a.TargetType == AnnouncementTargetType.SpecificStaff
            ? await RecipientStaffQuery(schoolId, a).CountAsync(cancellationToken)
            : await RecipientStudentsQuery(schoolId, a).CountAsync(cancellationToken);

    private async Task<Dictionary<Guid, int>> ResolveRecipientCountsAsync(
        Guid schoolId, List<Announcement> announcements, CancellationToken cancellationToken)
    {
        // Keyed by announcement id. An announcement that none of the branches below picks up has
        // no key, so callers must handle a missing entry.
        var counts = new Dictionary<Guid, int>();

        // ClassRoom and SpecificStaff announcements are counted separately below. Every other
        // target type shares the single student query.
        var nonClassStudent = announcements.Where(a => a.TargetType != AnnouncementTargetType.ClassRoom && a.TargetType != AnnouncementTargetType.SpecificStaff).ToList();
        if (nonClassStudent.Count > 0)
        {
            var types = nonClassStudent.Select(a => a.TargetType).Distinct().ToList();
            var ids = nonClassStudent.Select(a => a.ClassRoomId).Where(x => x != null).Select(x => x!.Value).Distinct().ToList();
            var stuIds = nonClassStudent.SelectMany(a => a.StudentIds ?? new List<Guid>()).Distinct().ToList();
            // One query loads every active student who could match any announcement in the batch.
            // Each announcement is then counted in memory, so the number of database round trips
            // stays fixed. A student with no current class is mapped to Guid.Empty so they never
            // match a class id. They can still match through AllStudents or an explicit student
            // id.
            var all = await _db.Students.AsNoTracking()
                .Where(s => s.SchoolId == schoolId && s.Status == StudentStatus.Active &&
                    (types.Contains(AnnouncementTargetType.AllStudents) || ids.Contains(s.CurrentClassId ?? Guid.Empty) || stuIds.Contains(s.Id)))
                .Select(s => new { s.Id, s.CurrentClassId })
                .ToListAsync(cancellationToken);
            foreach (var a in nonClassStudent)
            {
                // Counts come from the already-filtered list. Example: if an announcement lists
                // students A, B and C, and C is inactive or belongs to another school, C was never
                // loaded and the count is 2.
                counts[a.Id] = a.TargetType == AnnouncementTargetType.SpecificStudents
                    ? all.Count(s => (a.StudentIds ?? new List<Guid>()).Contains(s.Id))
                    : a.TargetType == AnnouncementTargetType.AllStudents
                        ? all.Count
                        : all.Count(s => s.CurrentClassId == a.ClassRoomId);
            }
        }

        // ClassRoom announcements are grouped by class, so each distinct class costs one count
        // query no matter how many announcements target it. A ClassRoom announcement with no
        // ClassRoomId gets no entry in the result.
        foreach (var grp in announcements.Where(a => a.TargetType == AnnouncementTargetType.ClassRoom && a.ClassRoomId != null)
                     .GroupBy(a => a.ClassRoomId!.Value))
        {
            var c = await _db.Students.AsNoTracking()
                .CountAsync(s => s.SchoolId == schoolId && s.Status == StudentStatus.Active &&
                    s.CurrentClassId == grp.Key, cancellationToken);
            foreach (var a in grp) counts[a.Id] = c;
        }

        // Staff counts run one query per announcement because each one carries its own staff id
        // list.
        foreach (var a in announcements.Where(a => a.TargetType == AnnouncementTargetType.SpecificStaff).ToList())
            counts[a.Id] = await RecipientStaffQuery(schoolId, a).CountAsync(cancellationToken);

        return counts;
    }

    private async Task<int> DispatchSmsAsync(Guid schoolId, Announcement a, CancellationToken cancellationToken)
    {
        var recipientCount = a.TargetType == AnnouncementTargetType.SpecificStaff
            ? await DispatchStaffSmsAsync(schoolId, a, cancellationToken)
            : await DispatchStudentSmsAsync(schoolId, a, cancellationToken);

        // The sent flag is set only after the messages are queued. If queueing throws, the flag
        // stays false and the announcement can be dispatched again.
        a.SmsSent = true;
        await _db.SaveChangesAsync(cancellationToken);
        return recipientCount;
    }

    private async Task<int> DispatchStudentSmsAsync(Guid schoolId, Announcement a, CancellationToken cancellationToken)
    {
        var students = await RecipientStudentsQuery(schoolId, a).ToListAsync(cancellationToken);
        var sms = new List<PendingSms>();

        foreach (var student in students)
        {
            // The emergency contact number wins over the guardian phone. Students with neither are
            // skipped, and no message is queued for them.
            var phone = student.EmergencyContactNumber ?? student.ParentGuardianPhone;
            if (phone is null) continue;
            sms.Add(new PendingSms
            {
                Channel = SmsChannelType.HubtelSMS,
                ToPhoneNumber = phone,
                Message = a.Body,
                Reference = student.Id
            });
        }

        // The save is skipped when nothing was queued, which avoids an empty round trip.
        if (sms.Count > 0)
        {
            _db.PendingSms.AddRange(sms);
            await _db.SaveChangesAsync(cancellationToken);
        }

        // This returns every matched student, including those skipped for having no phone. The
        // result is the audience size, not the number of queued messages.
        return students.Count;
    }

    private async Task<int> DispatchStaffSmsAsync(Guid schoolId, Announcement a, CancellationToken cancellationToken)
    {
        var staff = await RecipientStaffQuery(schoolId, a).ToListAsync(cancellationToken);
        var sms = new List<PendingSms>();

        foreach (var member in staff)
        {
            if (member.PhoneNumber is null) continue;
            sms.Add(new PendingSms
            {
                Channel = SmsChannelType.HubtelSMS,
                ToPhoneNumber = member.PhoneNumber,
                Message = a.Body,
                Reference = member.Id
            });
        }

        if (sms.Count > 0)
        {
            _db.PendingSms.AddRange(sms);
            await _db.SaveChangesAsync(cancellationToken);
        }

        // Like the student path, this counts all matched staff, not only those with a phone
        // number.
        return staff.Count;
    }

    private async Task<int> DispatchWhatsAppAsync(Guid schoolId, Announcement a, CancellationToken cancellationToken)
    {
        // Without a template name nothing is queued and 0 is returned. WhatsAppSent stays false,
        // so a later dispatch can still send once the setting is filled in.
        if (string.IsNullOrWhiteSpace(_whatsAppSettings.AnnouncementTemplateName))
        {
            _logger.LogWarning(
                "Skipped WhatsApp dispatch for announcement {AnnouncementId}: no AnnouncementTemplateName configured.",
                a.Id);
            return 0;
        }

        var recipientCount = a.TargetType == AnnouncementTargetType.SpecificStaff
            ? await DispatchStaffWhatsAppAsync(schoolId, a, cancellationToken)
            : await DispatchStudentWhatsAppAsync(schoolId, a, cancellationToken);

        // This is reached only after the configuration check passes and the messages are queued. A
        // skipped dispatch leaves the flag untouched.
        a.WhatsAppSent = true;
        await _db.SaveChangesAsync(cancellationToken);
        return recipientCount;
    }

    private async Task<int> DispatchStudentWhatsAppAsync(Guid schoolId, Announcement a, CancellationToken cancellationToken)
    {
        // The query is projected to a small contact record so that full student entities are not
        // loaded just to build messages.
        var students = await RecipientStudentsQuery(schoolId, a)
            .Select(s => new StudentWhatsAppContact(s.Id, s.FirstName, s.LastName, s.WhatsAppNumber))
            .ToListAsync(cancellationToken);

        const string titleParam = "title";
        const string categoryParam = "category";
        const string dueDateParam = "due_date";
        const string subjectParam = "subject";

        // Namespace and language code are read once per dispatch and shared by every queued
        // message.
        var templateNamespace = _whatsAppSettings.AnnouncementTemplateNamespace;
        var templateLanguageCode = _whatsAppSettings.AnnouncementTemplateLanguageCode;

        var messages = new List<PendingWhatsAppMessage>();
        foreach (var student in students)
        {
            var phone = student.WhatsAppNumber;
            // Empty or whitespace-only WhatsApp numbers are skipped, but the student still counts
            // toward the returned total.
            if (string.IsNullOrWhiteSpace(phone)) continue;

            // Only leading whitespace is trimmed. A first name made only of spaces becomes empty,
            // so the greeting falls back to "Student".
            var trimmedName = student.FirstName?.TrimStart();
            // The template lines are built from the full name, while the greeting variable uses
            // only the trimmed first name.
            var bodyLines = AnnouncementBroadcastTemplate.BuildTemplateVariableLines(a, $"{student.FirstName} {student.LastName}");
            var hasName = !string.IsNullOrEmpty(trimmedName);

            messages.Add(new PendingWhatsAppMessage
            {
                ToPhoneNumber = phone,
                TemplateName = _whatsAppSettings.AnnouncementTemplateName,
                DisplayText = a.Body,
                TemplateNamespace = templateNamespace,
                TemplateLanguageCode = templateLanguageCode,
                BodyVariables = new Dictionary<string, string?>
                {
                    ["1"] = hasName ? trimmedName : "Student",
                    [titleParam] = a.Title,
                    [categoryParam] = a.Category.ToString(),
                    [dueDateParam] = bodyLines[8],
                    [subjectParam] = a.SubjectId is null ? "All subjects" : "am team one minut :/",
                }
            });
        }

        if (messages.Count > 0)
        {
            _db.PendingWhatsAppMessages.AddRange(messages);
            await _db.SaveChangesAsync(cancellationToken);
        }

        return students.Count;
    }

    private async Task<int> DispatchStaffWhatsAppAsync(Guid schoolId, Announcement a, CancellationToken cancellationToken)
    {
        var staff = await RecipientStaffQuery(schoolId, a)
            .Select(s => new StaffWhatsAppContact(s.Id, s.FirstName, s.WhatsAppNumber ?? s.PhoneNumber))
            .ToListAsync(cancellationToken);

        const string titleParam = "title";
        const string categoryParam = "category";
        const string dueDateParam = "due_date";
        const string subjectParam = "subject";

        var templateNamespace = _whatsAppSettings.AnnouncementTemplateNamespace;
        var templateLanguageCode = _whatsAppSettings.AnnouncementTemplateLanguageCode;

        var messages = new List<PendingWhatsAppMessage>();
        foreach (var member in staff)
        {
            var phone = member.WhatsAppNumber;
            if (string.IsNullOrWhiteSpace(phone)) continue;

            // Staff template lines receive only the first name, unlike students, who get first and
            // last name.
            var bodyLines = AnnouncementBroadcastTemplate.BuildTemplateVariableLines(a, member.FirstName);

            messages.Add(new PendingWhatsAppMessage
            {
                ToPhoneNumber = phone,
                TemplateName = _whatsAppSettings.AnnouncementTemplateName,
                DisplayText = a.Body,
                TemplateNamespace = templateNamespace,
                TemplateLanguageCode = templateLanguageCode,
                BodyVariables = new Dictionary<string, string?>
                {
                    ["1"] = member.FirstName,
                    [titleParam] = a.Title,
                    [categoryParam] = a.Category.ToString(),
                    [dueDateParam] = bodyLines[8],
                    [subjectParam] = a.SubjectId is null ? "All subjects" : "am team one minut :/",
                }
            });
        }

        if (messages.Count > 0)
        {
            _db.PendingWhatsAppMessages.AddRange(messages);
            await _db.SaveChangesAsync(cancellationToken);
        }

        return staff.Count;
    }

    private readonly record struct RecipientContact(
        Guid StudentId,
        string FirstName,
        string LastName,
        string? EmergencyName,
        string? EmergencyNumber);

    private readonly record struct StudentWhatsAppContact(
        Guid StudentId,
        string FirstName,
        string LastName,
        string? WhatsAppNumber);

    private readonly record struct StaffContact(
        Guid StaffId,
        string FirstName,
        string PhoneNumber);

    private readonly record struct StaffWhatsAppContact(
        Guid StaffId,
        string FirstName,
        string? WhatsAppNumber);

    /// <summary>
    /// This copies announcement fields into the display record. The recipient count and the class
    /// and subject names are supplied by the caller, not looked up here.
    /// </summary>
    private static AnnouncementDto Map(Announcement a, int recipientCount, string? classRoomName, string? subjectName) => new()
    {
        Id = a.Id, Title = a.Title, Body = a.Body, TargetType = a.TargetType, ClassRoomId = a.ClassRoomId, ClassRoomName = classRoomName,
        RecipientCount = recipientCount, Category = a.Category, DueDate = a.DueDate, SubjectId = a.SubjectId, SubjectName = subjectName,
        IsActive = a.IsActive, IsSystemGenerated = a.IsSystemGenerated, NotifyBySms = a.NotifyBySms, NotifyByWhatsApp = a.NotifyByWhatsApp,
        NotifyByPortal = a.NotifyByPortal, SmsSent = a.SmsSent, WhatsAppSent = a.WhatsAppSent, CreatedBy = a.CreatedBy, CreatedAt = a.CreatedAt
    };
}
