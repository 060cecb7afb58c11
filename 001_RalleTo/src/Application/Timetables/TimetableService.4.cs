using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using EvvoRix.Timetables;

namespace RalleTo.Application.Timetables;

public partial class TimetableService : ITimetableService
{
    public async Task<List<TimetableConflictDto>> GetSlotConflictsAsync(
        IReadOnlyDictionary<Guid, ClassSubject> classSubjectsById,
        Guid termId,
        Guid excludeClassRoomId,
        IReadOnlyList<TimetableSlotPlacement> placements,
        CancellationToken cancellationToken)
    {
        var teacherIds = placements
            .Select(p =>
            {
                // The indexer throws KeyNotFoundException if a placement's class subject is
                // missing from the dictionary, so the caller must supply every referenced id.
                var cs = classSubjectsById[p.ClassSubjectId];
                return cs.TeacherId;
            })
            .Where(id => id.HasValue)
            .Select(id => id!.Value)
            .ToHashSet();
        // With no assigned teachers there is nothing to clash with, so the database query is
        // skipped.
        if (teacherIds.Count == 0) return new List<TimetableConflictDto>();

        // Slots of the excluded class are left out so the placements being replaced do not
        // conflict with themselves.
        var otherSlots = await _db.TimetableSlots
            .Where(s => s.TermId == termId
                && s.ClassRoomId != excludeClassRoomId
                && s.ClassSubject.TeacherId != null
                && teacherIds.Contains(s.ClassSubject.TeacherId.Value))
            .Select(s => new
            {
                s.DayOfWeek,
                s.TimetablePeriodId,
                TeacherId = s.ClassSubject.TeacherId!.Value,
                TeacherName = s.ClassSubject.Teacher!.FirstName + " " + s.ClassSubject.Teacher.LastName,
                ClassName = s.ClassRoom.ClassName
            })
            .ToListAsync(cancellationToken);

        if (otherSlots.Count == 0) return new List<TimetableConflictDto>();

        var conflicts = new List<TimetableConflictDto>();
        foreach (var placement in placements)
        {
            var cs = classSubjectsById[placement.ClassSubjectId];
            // A placement with no teacher can never clash.
            if (cs.TeacherId == null) continue;
            // Only the first matching slot is reported, so each placement yields at most one
            // warning even if its teacher clashes in several other classes at that time.
            var matching = otherSlots.FirstOrDefault(o =>
                o.DayOfWeek == placement.DayOfWeek
                && o.TimetablePeriodId == placement.TimetablePeriodId
                && o.TeacherId == cs.TeacherId.Value);
            if (matching != null)
            {
                conflicts.Add(new TimetableConflictDto
                {
                    DayOfWeek = placement.DayOfWeek,
                    TimetablePeriodId = placement.TimetablePeriodId,
                    ClassSubjectId = placement.ClassSubjectId,
                    Message = $"{matching.TeacherName} is already teaching {matching.ClassName} at this time."
                });
            }
        }
        return conflicts;
    }
}
