using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Timetables;

public partial class TimetableService : ITimetableService
{
    public async Task<Result<GenerateTimetableResultDto>> GenerateAsync(
        Guid schoolId, Guid classRoomId, GenerateTimetableRequest request, CancellationToken cancellationToken = default)
    {
        var classRoom = await _db.ClassRooms
            .FirstOrDefaultAsync(c => c.Id == classRoomId && c.SchoolId == schoolId, cancellationToken);
        if (classRoom == null)
            return Result<GenerateTimetableResultDto>.Failure("Class not found.");
        if (classRoom.TimetablePeriodGroupId == null)
            return Result<GenerateTimetableResultDto>.Failure(
                "Assign this class a period structure before generating its timetable.");

        var term = await _db.Terms
            .FirstOrDefaultAsync(t => t.Id == request.TermId && t.SchoolId == schoolId, cancellationToken);
        if (term == null)
            return Result<GenerateTimetableResultDto>.Failure("Term not found.");

        // What this class needs: each subject's periods-per-week, with a teacher assigned.
        var classSubjects = await _db.ClassSubjects
            .Include(cs => cs.Subject)
            .Include(cs => cs.Teacher)
            .Where(cs => cs.ClassRoomId == classRoomId && cs.SchoolId == schoolId)
            .ToListAsync(cancellationToken);
        var candidates = classSubjects
            .Where(cs => cs.TeacherId != null)
            .ToList();
        if (candidates.Count == 0)
            return Result<GenerateTimetableResultDto>.Failure(
                "Assign a teacher to at least one subject before generating a timetable.");

        // The teaching periods the grid has.
        var teachingPeriods = await _db.TimetablePeriods
            .Where(p => p.TimetablePeriodGroupId == classRoom.TimetablePeriodGroupId && p.IsTeachingPeriod)
            .ToListAsync(cancellationToken);
        if (teachingPeriods.Count == 0)
            return Result<GenerateTimetableResultDto>.Failure(
                "This class's period structure has no teaching periods set up yet.");

        // Slots this class already has in this term.
        var existing = await _db.TimetableSlots
            .Where(s => s.ClassRoomId == classRoomId && s.TermId == request.TermId)
            .ToListAsync(cancellationToken);
        // Existing slots are never replaced; they only shrink the free list and are returned
        // alongside the new ones.
        var occupied = existing.Select(s => (s.DayOfWeek, s.TimetablePeriodId)).ToHashSet();

        // A teacher already teaching another class then is off-limits for that period.
        var busy = (await _db.TimetableSlots
                .Where(s => s.TermId == request.TermId && s.ClassRoomId != classRoomId &&
                            s.ClassSubject.TeacherId != null)
                .Select(s => new { s.DayOfWeek, s.TimetablePeriodId, TeacherId = s.ClassSubject!.TeacherId!.Value })
                .ToListAsync(cancellationToken))
            .Select(x => (x.DayOfWeek, x.TimetablePeriodId, x.TeacherId))
            .ToHashSet();

        // Every empty class-period, Monday to Friday.
        var free = new List<(int day, Guid periodId)>();
        // Days are numbered 1 to 5 for Monday to Friday. With 8 teaching periods and 3 of them
        // occupied, free holds 40 - 3 = 37 slots.
        foreach (var day in Enumerable.Range(1, 5))
            foreach (var period in teachingPeriods)
                if (!occupied.Contains((day, period.Id))) free.Add((day, period.Id));

        // The generator is unseeded, so two calls with the same data can give different layouts.
        var random = new Random();
        // Each count goes down by one per placed period and never below zero, because a subject at
        // zero is skipped.
        var remaining = candidates.ToDictionary(cs => cs.Id, cs => cs.PeriodsPerWeek);
        var filledThisRun = new Dictionary<(int day, Guid periodId), Guid>();
        // New slots are only built here and returned. This method does not add them to _db.
        var proposed = new List<TimetableSlot>();

        void TryAssign(IEnumerable<(int day, Guid periodId)> slots)
        {
            foreach (var slot in slots.Where(s => !filledThisRun.ContainsKey(s)))
            {
                // Candidates are tried in list order for every slot, so a subject earlier in the
                // list takes a slot before a later one gets a chance to.
                foreach (var cs in candidates)
                {
                    if (remaining[cs.Id] == 0) continue;
                    // TeacherId is non-null here because candidates only holds subjects with a
                    // teacher assigned.
                    if (busy.Contains((slot.day, slot.periodId, cs.TeacherId!.Value))) continue;

                    proposed.Add(new TimetableSlot
                    {
                        ClassRoomId = classRoomId,
                        TermId = request.TermId,
                        DayOfWeek = slot.day,
                        TimetablePeriodId = slot.periodId,
                        ClassSubjectId = cs.Id,
                    });
                    // Marking the slot stops a later pass from putting a second subject into the
                    // same class period.
                    filledThisRun[slot] = cs.Id;
                    remaining[cs.Id]--;
                    break;
                }
            }
        }

        TryAssign(free.OrderBy(_ => random.Next()));
        TryAssign(free.Where(s => !filledThisRun.ContainsKey(s)).OrderBy(_ => random.Next()));

        var subjectLookup = classSubjects.ToDictionary(cs => cs.Id);
        var periodLookup = teachingPeriods.ToDictionary(p => p.Id);

        var existingDtos = existing.Select(s => ToDto(s, subjectLookup, periodLookup));
        var proposedDtos = proposed.Select(s => ToDto(s, subjectLookup, periodLookup));
        // A subject needing 5 periods with 2 still remaining reports 3 scheduled.
        var shortfalls = candidates
            .Where(cs => remaining[cs.Id] > 0)
            .Select(cs => new TimetableGenerationShortfallDto
            {
                ClassSubjectId = cs.Id,
                SubjectId = cs.SubjectId,
                SubjectName = cs.Subject!.Name,
                TeacherName = cs.Teacher!.FullName,
                PeriodsPerWeek = cs.PeriodsPerWeek,
                PeriodsScheduled = cs.PeriodsPerWeek - remaining[cs.Id],
            })
            .ToList();

        return Result<GenerateTimetableResultDto>.Success(new GenerateTimetableResultDto
        {
            Slots = existingDtos.Concat(proposedDtos).ToList(),
            Shortfalls = shortfalls,
        });
    }
}
