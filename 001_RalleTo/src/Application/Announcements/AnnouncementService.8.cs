using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using RalleTo.Shared.Constants;
using RalleTo.Shared.DTOs.Announcements;

namespace RalleTo.Application.Announcements;

public partial class AnnouncementService : IAnnouncementService
{
    /// <summary>
    /// Resolves total recipient counts for a batch of announcements in a fixed number
    /// of round trips regardless of batch size.
    ///
    ///   AllStudents      — 1 COUNT, shared across all announcements of this type
    ///   ClassRoom        — 1 GROUP BY on CurrentClassId (active students in the requested
    ///                      class IDs only), then lookup per announcement in memory
    ///   SpecificStudents — 1 pull of all distinct student IDs across all announcements,
    ///                      then count matches per announcement in memory
    ///   SpecificStaff    — same pattern as SpecificStudents
    ///
    /// Result keyed by AnnouncementId — caller does a simple dictionary lookup.
    /// </summary>
    private async Task<Dictionary<Guid, int>> GetRecipientCountsAsync(
        Guid schoolId,
        List<Announcement> announcements,
        CancellationToken cancellationToken)
    {
        // Only the four target types below get an entry, so an announcement of any other target
        // type has no key in the result.
        var result = new Dictionary<Guid, int>(announcements.Count);

        var byType = announcements
            .GroupBy(a => a.TargetType)
            .ToDictionary(g => g.Key, g => g.ToList());

        // One COUNT serves every AllStudents announcement in the batch, so two such announcements
        // both get the same number, e.g. 412.
        if (byType.TryGetValue(AnnouncementTargetType.AllStudents, out var allStudentAnnouncements))
        {
            var activeStudentCount = await _db.Students
                .AsNoTracking()
                .CountAsync(s => s.SchoolId == schoolId && s.Status == StudentStatus.Active, cancellationToken);

            foreach (var announcement in allStudentAnnouncements)
                result[announcement.Id] = activeStudentCount;
        }

        if (byType.TryGetValue(AnnouncementTargetType.ClassRoom, out var classAnnouncements))
        {
            // Every ClassRoom announcement must carry a ClassRoomId; .Value throws on a null one
            // and fails the whole batch.
            var classIds = classAnnouncements
                .Select(a => a.ClassRoomId.Value)
                .Distinct()
                .ToList();

            // A class with no active students produces no group, so it is absent from this
            // dictionary.
            var countsByClass = await _db.Students
                .AsNoTracking()
                .Where(s => s.SchoolId == schoolId
                            && s.Status == StudentStatus.Active
                            && s.CurrentClassId != default(Guid)
                            && classIds.Contains(s.CurrentClassId))
                .GroupBy(s => s.CurrentClassId)
                .Select(g => new { ClassRoomId = g.Key, Count = g.Count() })
                .ToDictionaryAsync(x => x.ClassRoomId, x => x.Count, cancellationToken);

            // GetValueOrDefault turns an absent class into 0 rather than a missing key.
            foreach (var announcement in classAnnouncements)
                result[announcement.Id] = countsByClass.GetValueOrDefault(announcement.ClassRoomId.Value);
        }

        if (byType.TryGetValue(AnnouncementTargetType.SpecificStudents, out var studentAnnouncements))
        {
            // A null StudentIds counts as empty, and Distinct means a student named by several
            // announcements is fetched only once.
            var allStudentIds = studentAnnouncements
                .SelectMany(a => a.StudentIds ?? new List<Guid>())
                .Distinct()
                .ToList();

            // With no IDs at all the query is skipped and every announcement of this type gets 0.
            if (allStudentIds.Count > 0)
            {
                var activeStudentIds = (await _db.Students
                    .AsNoTracking()
                    .Where(s => s.SchoolId == schoolId
                                && s.Status == StudentStatus.Active
                                && allStudentIds.Contains(s.Id))
                    .Select(s => s.Id)
                    .ToListAsync(cancellationToken))
                    .ToHashSet();

                // Duplicates within one announcement's list are counted each time, e.g. [A, A, B]
                // with A and B active gives 3.
                foreach (var announcement in studentAnnouncements)
                    result[announcement.Id] = (announcement.StudentIds ?? new List<Guid>()).Count(activeStudentIds.Contains);
            }
            else
            {
                foreach (var announcement in studentAnnouncements)
                    result[announcement.Id] = 0;
            }
        }

        if (byType.TryGetValue(AnnouncementTargetType.SpecificStaff, out var staffAnnouncements))
        {
            // Same pattern as SpecificStudents, checked against Staff and StaffStatus.Active.
            var allStaffIds = staffAnnouncements
                .SelectMany(a => a.StaffIds ?? new List<Guid>())
                .Distinct()
                .ToList();

            if (allStaffIds.Count > 0)
            {
                var activeStaffIds = (await _db.Staff
                    .AsNoTracking()
                    .Where(s => s.SchoolId == schoolId
                                && s.Status == StaffStatus.Active
                                && allStaffIds.Contains(s.Id))
                    .Select(s => s.Id)
                    .ToListAsync(cancellationToken))
                    .ToHashSet();

                // IDs that belong to another school or to inactive staff are not in the set, so
                // they add nothing.
                foreach (var announcement in staffAnnouncements)
                    result[announcement.Id] = (announcement.StaffIds ?? new List<Guid>()).Count(activeStaffIds.Contains);
            }
            else
            {
                foreach (var announcement in staffAnnouncements)
                    result[announcement.Id] = 0;
            }
        }

        return result;
    }
}
