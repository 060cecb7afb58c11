using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Timetables;

public partial class TimetableService : ITimetableService
{
    /// <summary>
    /// Builds a preview of copying this class's timetable from the source term into the destination
    /// term. Nothing is written to the database. Any slot that can't be placed is listed in
    /// Unresolved, and only the slots that can be placed come back as copies.
    /// </summary>
    public async Task<Result<CopyTimetableResultDto>> CopyTimetableGridAsync(Guid classRoomId, Guid schoolId, CopyTimetableGridRequest request, CancellationToken cancellationToken)
    {
        // The class must belong to the school and already have a period structure to resolve its slots against.
        var classRoom = await _db.ClassRooms.FirstOrDefaultAsync(c => c.Id == classRoomId && c.SchoolId == schoolId, cancellationToken);
        if (classRoom == null)
        {
            return Result<CopyTimetableResultDto>.Failure("Class not found.");
        }

        if (classRoom.TimetablePeriodGroupId == null)
        {
            return Result<CopyTimetableResultDto>.Failure("Assign this class a period structure before copying a timetable into it.");
        }

        if (request.SourceTermId == request.DestinationTermId)
        {
            return Result<CopyTimetableResultDto>.Failure("Source and destination term can't be the same.");
        }

        var destinationTerm = await _db.Terms.FirstOrDefaultAsync(t => t.Id == request.DestinationTermId && t.SchoolId == schoolId, cancellationToken);
        if (destinationTerm == null)
        {
            return Result<CopyTimetableResultDto>.Failure("Destination term not found.");
        }

        var sourceTermExists = await _db.Terms.AnyAsync(t => t.Id == request.SourceTermId && t.SchoolId == schoolId, cancellationToken);
        if (!sourceTermExists)
        {
            return Result<CopyTimetableResultDto>.Failure("Source term not found.");
        }

        var sourceSlots = await _db.TimetableSlots
            .Where(s => s.ClassRoomId == classRoomId && s.TermId == request.SourceTermId)
            .Select(s => new { s.DayOfWeek, s.TimetablePeriodId, s.RoomLabel, SubjectId = s.ClassSubject.SubjectId, SubjectName = s.ClassSubject.Subject.SubjectName })
            .ToListAsync(cancellationToken);
        if (sourceSlots.Count == 0)
        {
            return Result<CopyTimetableResultDto>.Failure("The source term has no saved timetable for this class.");
        }

        // Resolve each source slot's subject to this class's own class-subject in the destination
        // term, by subject rather than id. A subject dropped since the source term makes that slot
        // unresolvable, and is reported rather than silently placed elsewhere.
        var destinationClassSubjects = await _db.ClassSubjects
            .Include(cs => cs.Subject)
            .Include(cs => cs.Teacher)
            .Where(cs => cs.ClassRoomId == classRoomId && cs.SchoolId == schoolId && cs.AcademicYearId == destinationTerm!.AcademicYearId)
            .ToListAsync(cancellationToken);
        // ToDictionary throws if two class-subjects share a SubjectId. So this class can hold at
        // most one class-subject per subject in the destination academic year.
        var destinationBySubject = destinationClassSubjects.ToDictionary(cs => cs.SubjectId);

        var destinationPeriods = await _db.TimetablePeriods
            .Where(p => p.TimetablePeriodGroupId == classRoom!.TimetablePeriodGroupId)
            .ToDictionaryAsync(p => p.Id, cancellationToken);
        var destinationTeachingPeriodIds = destinationPeriods.Values
            .Where(p => p.IsTeachingPeriod)
            .Select(p => p.Id)
            .ToHashSet();
        var occupiedInDestination = (await _db.TimetableSlots
            .Where(s => s.ClassRoomId == classRoomId && s.TermId == request.DestinationTermId)
            .Select(s => new { s.DayOfWeek, s.TimetablePeriodId })
            .ToListAsync(cancellationToken))
            .Select(s => (s.DayOfWeek, s.TimetablePeriodId))
            .ToHashSet();

        var unresolved = new List<TimetableCopyUnresolvedDto>();
        var toCopy = new List<(int DayOfWeek, Guid TimetablePeriodId, ClassSubject ClassSubject, string? RoomLabel)>();
        foreach (var source in sourceSlots)
        {
            // The checks run in order, and each slot gets only the first reason that applies. For
            // example, a slot with no teacher is never also reported as sitting in an occupied
            // period.
            if (!destinationBySubject.TryGetValue(source.SubjectId, out var destinationClassSubject))
            {
                unresolved.Add(new TimetableCopyUnresolvedDto { SubjectName = source.SubjectName, Reason = "Not taught by this class in the destination term." });
            }
            else if (destinationClassSubject.TeacherId == null)
            {
                unresolved.Add(new TimetableCopyUnresolvedDto { SubjectName = source.SubjectName, Reason = "No teacher assigned yet for the destination term." });
            }
            else if (!destinationTeachingPeriodIds.Contains(source.TimetablePeriodId))
            {
                unresolved.Add(new TimetableCopyUnresolvedDto { SubjectName = source.SubjectName, Reason = "This class's period structure has changed since the source term." });
            }
            else if (occupiedInDestination.Contains((source.DayOfWeek, source.TimetablePeriodId)))
            {
                unresolved.Add(new TimetableCopyUnresolvedDto { SubjectName = source.SubjectName, Reason = "The destination term already has a subject placed in that period." });
            }
            else
            {
                toCopy.Add((source.DayOfWeek, source.TimetablePeriodId, destinationClassSubject, source.RoomLabel));
            }
        }

        var newPlacements = toCopy
            .Select(c => new TimetableSlotPlacement { DayOfWeek = c.DayOfWeek, TimetablePeriodId = c.TimetablePeriodId, ClassSubjectId = c.ClassSubject.Id, RoomLabel = c.RoomLabel })
            .ToList();
        // One class-subject can cover many slots, so duplicates are dropped first. Without this,
        // ToDictionary would throw on the second slot of the same subject.
        var classSubjectById = toCopy
            .DistinctBy(c => c.ClassSubject.Id)
            .ToDictionary(c => c.ClassSubject.Id, c => c.ClassSubject);

        // A resolvable slot that would double-book its teacher is still copied, but flagged.
        var clashes = await FindTeacherClashesAsync(request.DestinationTermId, classRoomId, newPlacements, classSubjectById, cancellationToken);
        // Keyed by day, period and class-subject. This throws if FindTeacherClashesAsync returns
        // the same combination twice.
        var clashLookup = clashes.ToDictionary(c => (c.DayOfWeek, c.TimetablePeriodId, c.ClassSubjectId));

        var copied = toCopy
            .Select(c => new TimetableSlotDto
            {
                Id = null,
                DayOfWeek = c.DayOfWeek,
                TimetablePeriodId = c.TimetablePeriodId,
                ClassSubjectId = c.ClassSubject.Id,
                SubjectId = c.ClassSubject.SubjectId,
                TeacherId = c.ClassSubject.TeacherId,
                RoomLabel = c.RoomLabel,
                HasClash = clashLookup.ContainsKey((c.DayOfWeek, c.TimetablePeriodId, c.ClassSubject.Id))
            })
            .ToList();

        // Returned rather than saved. Everything already placed in the destination term is
        // included alongside the copied slots.
        var existing = await LoadSlotDtosAsync(classRoomId, request.DestinationTermId, false, cancellationToken);

        // Unresolved entries name the subject but not the day or period. A subject that fails in
        // several slots appears once for each slot.
        return Result<CopyTimetableResultDto>.Success(new CopyTimetableResultDto
        {
            Slots = existing.Concat(copied).ToList(),
            Unresolved = unresolved
        });
    }
}
