using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Announcements;

public partial class AnnouncementService : IAnnouncementService
{
    /// <summary>
    /// Validates the request, saves the announcement, logs it and, when active, dispatches it.
    /// Every validation failure returns before anything is written. The DTO carries the audience or
    /// pushed count.
    /// </summary>
    public async Task<Result<AnnouncementDto>> CreateAsync(CreateAnnouncementRequest request, Guid schoolId, string? actor, CancellationToken cancellationToken)
    {
        // All the simple rule checks first — they don't need the database.
        var title = request.Title.Trim();
        // Trimming comes before the checks, so whitespace-only input counts as empty and the
        // length limits apply to the trimmed text.
        var body = request.Body.Trim();

        if (string.IsNullOrWhiteSpace(title)) return Result<AnnouncementDto>.Failure("Title is required.");
        if (title.Length > TitleMaxLength) return Result<AnnouncementDto>.Failure($"Title must be {TitleMaxLength} characters or fewer.");
        if (string.IsNullOrWhiteSpace(body)) return Result<AnnouncementDto>.Failure("Message body is required.");
        if (body.Length > BodyMaxLength) return Result<AnnouncementDto>.Failure($"Message body must be {BodyMaxLength} characters or fewer.");
        if (request.Category == AnnouncementCategory.Homework && request.DueDate is null)
            return Result<AnnouncementDto>.Failure("Choose a due date for this homework.");

        // Now look up the things the announcement links to. A subject must be one
        // at this school; only a class-targeted announcement needs a class.
        // Anything that doesn't belong here reads as "not found" — this app
        // never tells an admin at one school that another school's row exists.
        string? subjectName = null;
        if (request.SubjectId.HasValue)
        {
            // Filtering on schoolId as well as Id makes another school's subject read as "not
            // found".
            subjectName = await _db.Subjects.Where(s => s.Id == request.SubjectId && s.SchoolId == schoolId)
                                            .Select(s => s.SubjectName)
                                            .FirstOrDefaultAsync(cancellationToken);
            if (subjectName is null) return Result<AnnouncementDto>.Failure("Subject not found.");
        }

        string? className = null;
        // Only a class-targeted announcement needs ClassRoomId. For other targets it is ignored
        // here and cleared when the entity is built.
        if (request.TargetType == AnnouncementTargetType.ClassRoom)
        {
            if (request.ClassRoomId is null)
                return Result<AnnouncementDto>.Failure("Choose a class.");

            className = await _db.ClassRooms.Where(c => c.Id == request.ClassRoomId && c.SchoolId == schoolId)
                                            .Select(c => c.ClassName)
                                            .FirstOrDefaultAsync(cancellationToken);
            if (className is null) return Result<AnnouncementDto>.Failure("Class not found.");
        }

        // Targeted announcements need a recipients list.
        if (request.TargetType == AnnouncementTargetType.SpecificStudents)
        {
            if (request.StudentIds is null || request.StudentIds.Count == 0)
                return Result<AnnouncementDto>.Failure("Choose at least one student.");
        }

        if (request.TargetType == AnnouncementTargetType.SpecificStaff)
        {
            if (request.StaffIds is null || request.StaffIds.Count == 0)
                return Result<AnnouncementDto>.Failure("Choose at least one staff member.");

            // Staff have no child-app account — Parent Portal doesn't reach them.
            if (request.NotifyByPortal)
                return Result<AnnouncementDto>.Failure("Parent Portal doesn't apply to staff announcements.");

            if (!request.NotifyBySms && !request.NotifyByWhatsApp)
                return Result<AnnouncementDto>.Failure("Choose at least one way to notify staff: SMS or WhatsApp.");
        }

        // Plan tier gates.
        if (request.NotifyByPortal || request.NotifyByWhatsApp)
        {
            // The school and its plan are only loaded when a plan-gated channel (Portal or
            // WhatsApp) is requested.
            var school = await _db.Schools.Include(s => s.PlanRef)
                                          .FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
            if (school is null) return Result<AnnouncementDto>.Failure("School not found.");

            var limits = school.GetEffectiveLimits();
            if (request.NotifyByPortal && !limits.ParentPortalEnabled)
                return Result<AnnouncementDto>.Failure("Parent Portal requires a plan with the Parent Portal feature enabled.");
            if (request.NotifyByWhatsApp && !limits.WhatsAppNotificationsEnabled)
                return Result<AnnouncementDto>.Failure("WhatsApp notifications require a plan with the WhatsApp Notifications feature enabled (Pro or Enterprise).");
        }

        // Each target field is kept only for its own target type, so a stale class, student list
        // or staff list from the request is never stored. DueDate is likewise kept only for
        // homework.
        var announcement = new Announcement
        {
            SchoolId = schoolId,
            Title = title,
            Body = body,
            TargetType = request.TargetType,
            ClassRoomId = request.TargetType == AnnouncementTargetType.ClassRoom ? request.ClassRoomId : null,
            StudentIds = request.TargetType == AnnouncementTargetType.SpecificStudents ? request.StudentIds : null,
            StaffIds = request.TargetType == AnnouncementTargetType.SpecificStaff ? request.StaffIds : null,
            IsActive = request.IsActive,
            NotifyBySms = request.NotifyBySms,
            NotifyByWhatsApp = request.NotifyByWhatsApp,
            NotifyByPortal = request.NotifyByPortal,
            Category = request.Category,
            DueDate = request.Category == AnnouncementCategory.Homework ? request.DueDate : null,
            SubjectId = request.SubjectId,
            CreatedBy = actor
        };

        // Worst-case SMS count = current audience size. Only counted when SMS is
        // actually being sent.
        if (announcement.IsActive && announcement.NotifyBySms)
        {
            // Only recipients with a number on file count toward the SMS cost: staff by
            // PhoneNumber, students by EmergencyNumber. Anyone without one is never texted, so
            // they never use up credit.
            var recipientCount = announcement.TargetType == AnnouncementTargetType.SpecificStaff
                ? await RecipientStaffQuery(schoolId, announcement).CountAsync(s => !string.IsNullOrWhiteSpace(s.PhoneNumber), cancellationToken)
                : await RecipientStudentsQuery(schoolId, announcement).CountAsync(s => !string.IsNullOrWhiteSpace(s.EmergencyNumber), cancellationToken);

            // If no school row matches, FirstOrDefaultAsync yields 0, so any audience with at
            // least one number fails the check below.
            var currentBalance = await _db.Schools.Where(s => s.Id == schoolId).Select(s => s.SchoolSMSBalance).FirstOrDefaultAsync(cancellationToken);
            // Strictly greater fails. With 35 credits, 35 recipients pass and 36 fail.
            if (recipientCount > currentBalance)
            {
                var noun = announcement.TargetType == AnnouncementTargetType.SpecificStaff ? "staff members" : "guardians";
                // Singular "credit" only when exactly 1 is left, e.g. "only has 1 SMS credit left"
                // versus "0 SMS credits".
                return Result<AnnouncementDto>.Failure($"This would text {recipientCount} {noun}, but the school only has {currentBalance} SMS credit{(currentBalance == 1 ? "" : "s")} left. Reduce the audience, uncheck SMS, or top up SMS credit first.");
            }
        }

        _db.Announcements.Add(announcement);
        // The row is saved before the activity log and before anything is sent.
        await _db.SaveChangesAsync(cancellationToken);

        await _activityLogger.LogAsync(schoolId, actor, "announcement.created",
            $"created the announcement \"{title}\"", null, cancellationToken);

        var itemsPushed = 0;
        if (announcement.IsActive)
        {
            // Without SMS the count falls back to the audience size, so the returned number means
            // the same thing whichever channels are chosen.
            if (announcement.NotifyBySms)
                itemsPushed = await DispatchSmsAsync(schoolId, announcement, cancellationToken);
            else
                itemsPushed = await ResolveRecipientCountAsync(schoolId, announcement, cancellationToken);

            // Max, not a sum, because SMS and WhatsApp reach the same audience. With 30 sent by
            // SMS and 25 by WhatsApp the count is 30, not 55.
            if (announcement.NotifyByWhatsApp)
                itemsPushed = Math.Max(itemsPushed, await DispatchWhatsAppAsync(schoolId, announcement, cancellationToken));

            // Guardians, not staff — staff have no Parent Portal app to push to.
            if (announcement.TargetType != AnnouncementTargetType.SpecificStaff)
            {
                // One student ID list serves both the in-app notification and the parent push, so
                // both go to the same set of students.
                var studentIds = await RecipientStudentsQuery(schoolId, announcement)
                    .Select(s => s.Id).ToListAsync(cancellationToken);

                await _notifications.NotifyStudentsAsync(studentIds, cancellationToken);
                await PushAnnouncementToParentsAsync(studentIds, announcement, cancellationToken);
            }

            // The receipt is only pushed for active announcements. Drafts fall to the else branch
            // and send nothing.
            await PushAnnouncementSentReceiptAsync(schoolId, announcement, cancellationToken);
        }
        else
        {
            // An inactive announcement is saved as a draft — nothing goes out;
            // the count is just the audience size.
            itemsPushed = await ResolveRecipientCountAsync(schoolId, announcement, cancellationToken);
        }

        return Result<AnnouncementDto>.Success(Map(announcement, itemsPushed, className, subjectName));
    }
}
