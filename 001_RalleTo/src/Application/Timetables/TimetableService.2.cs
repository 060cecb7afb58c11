using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Assessments;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Timetables;

public partial class TimetableService : ITimetableService
{
    /// <summary>
    /// Saves a class's weekly grid for one term after validating class, term, subjects, periods and
    /// teacher clashes; any failed check returns before the database is touched.
    /// </summary>
    public async Task<Result<List<TimetableSlotDto>>> SaveGridAsync(
        Guid schoolId, Guid classRoomId, SaveTimetableGridRequest request, CancellationToken cancellationToken = default)
    {
        var classRoom = await _db.ClassRooms.FirstOrDefaultAsync(
            c => c.Id == classRoomId && c.SchoolId == schoolId, cancellationToken);
        if (classRoom is null)
            return Result<List<TimetableSlotDto>>.Failure("Class not found.");
        // The period group id is captured here because later period checks filter on it.
        if (classRoom.TimetablePeriodGroupId is not { } groupId)
            return Result<List<TimetableSlotDto>>.Failure(
                "Assign this class a period structure before building its timetable.");

        var term = await _db.Terms.FirstOrDefaultAsync(
            t => t.Id == request.TermId && t.SchoolId == schoolId, cancellationToken);
        if (term is null)
            return Result<List<TimetableSlotDto>>.Failure("Term not found.");

        // A class has exactly one subject in any given period — two placements can't share a cell.
        var seenCells = new HashSet<(int DayOfWeek, Guid TimetablePeriodId)>();
        foreach (var placement in request.Slots)
        {
            // HashSet.Add returns false on a repeat, so the first duplicate (day, period) pair
            // stops the save before any database lookups.
            if (!seenCells.Add((placement.DayOfWeek, placement.TimetablePeriodId)))
                return Result<List<TimetableSlotDto>>.Failure("This class has more than one subject placed in the same period.");
        }

        var classSubjectIds = request.Slots.Select(s => s.ClassSubjectId).Distinct().ToList();
        var classSubjects = await _db.ClassSubjects
            .Where(cs => classSubjectIds.Contains(cs.Id) && cs.ClassRoomId == classRoomId && cs.SchoolId == schoolId)
            .ToDictionaryAsync(cs => cs.Id, cancellationToken);
        // Ids were made distinct first, so a count mismatch means at least one id is unknown,
        // belongs to another class, or belongs to another school.
        if (classSubjects.Count != classSubjectIds.Count)
            return Result<List<TimetableSlotDto>>.Failure("One or more subjects are invalid for this class.");
        if (classSubjects.Values.Any(cs => cs.TeacherId is null))
            return Result<List<TimetableSlotDto>>.Failure("Every subject placed in the timetable must have a teacher assigned first.");

        var periodIds = request.Slots.Select(s => s.TimetablePeriodId).Distinct().ToList();
        var periods = await _db.TimetablePeriods
            .Where(p => periodIds.Contains(p.Id) && p.TimetablePeriodGroupId == groupId)
            .ToDictionaryAsync(p => p.Id, cancellationToken);
        // Periods must belong to the class's own period group; a period from another structure
        // counts as missing here.
        if (periods.Count != periodIds.Count)
            return Result<List<TimetableSlotDto>>.Failure("One or more periods are invalid for this class's period structure.");
        if (periods.Values.Any(p => !p.IsTeachingPeriod))
            return Result<List<TimetableSlotDto>>.Failure("A subject can't be placed in a non-teaching period (e.g. a break).");

        // Teacher double-booking is checked only after every class subject is known to belong to
        // this class and have a teacher, so the clash lookup can rely on each placement's subject
        // being in the dictionary.
        var clashes = await FindTeacherClashesAsync(request.TermId, classRoomId, request.Slots, classSubjects, cancellationToken);
        if (clashes.Count > 0)
            return Result<List<TimetableSlotDto>>.Failure(clashes.Select(c => c.Message).ToArray());

        // The whole grid for this class and term is replaced: old slots are removed and the new
        // ones are added in the same SaveChanges, so a failed save leaves the previous grid in
        // place.
        var existing = await _db.TimetableSlots
            .Where(s => s.ClassRoomId == classRoomId && s.TermId == request.TermId)
            .ToListAsync(cancellationToken);
        _db.TimetableSlots.RemoveRange(existing);

        foreach (var placement in request.Slots)
        {
            _db.TimetableSlots.Add(new TimetableSlot
            {
                SchoolId = schoolId,
                TermId = request.TermId,
                ClassRoomId = classRoomId,
                DayOfWeek = placement.DayOfWeek,
                TimetablePeriodId = placement.TimetablePeriodId,
                ClassSubjectId = placement.ClassSubjectId,
                RoomLabel = string.IsNullOrWhiteSpace(placement.RoomLabel) ? null : placement.RoomLabel.Trim()
            });
        }

        await _db.SaveChangesAsync(cancellationToken);
        // The saved grid is read back from the database so the returned ids and names reflect what
        // was stored.
        return Result<List<TimetableSlotDto>>.Success(await LoadSlotDtosAsync(classRoomId, request.TermId, isGenerated: false, cancellationToken));
    }

    public async Task<Result<List<TimetableConflictDto>>> CheckClashesAsync(
        Guid schoolId, Guid classRoomId, CheckTimetableClashesRequest request, CancellationToken cancellationToken = default)
    {
        var classRoom = await _db.ClassRooms.FirstOrDefaultAsync(
            c => c.Id == classRoomId && c.SchoolId == schoolId, cancellationToken);
        if (classRoom is null)
            return Result<List<TimetableConflictDto>>.Failure("Class not found.");

        // Unlike saving, unknown subjects or subjects without a teacher are not an error here;
        // they are dropped and only the remaining placements are checked.
        var classSubjectIds = request.Slots.Select(s => s.ClassSubjectId).Distinct().ToList();
        var classSubjects = await _db.ClassSubjects
            .Where(cs => classSubjectIds.Contains(cs.Id) && cs.ClassRoomId == classRoomId && cs.SchoolId == schoolId && cs.TeacherId != null)
            .ToDictionaryAsync(cs => cs.Id, cancellationToken);

        // Placements whose subject was filtered out are excluded so the clash check only sees
        // subjects present in the lookup.
        var validPlacements = request.Slots.Where(s => classSubjects.ContainsKey(s.ClassSubjectId)).ToList();
        return Result<List<TimetableConflictDto>>.Success(
            await FindTeacherClashesAsync(request.TermId, classRoomId, validPlacements, classSubjects, cancellationToken));
    }

    public async Task<Result<List<MyScheduleEntryDto>>> GetMyScheduleAsync(
        Guid schoolId, Guid staffId, Guid termId, CancellationToken cancellationToken = default)
    {
        var staff = await _db.Staff.FirstOrDefaultAsync(s => s.Id == staffId && s.SchoolId == schoolId, cancellationToken);
        // The staff lookup is scoped to the school, so a staff id from another school is reported
        // as not found.
        if (staff is null)
            return Result<List<MyScheduleEntryDto>>.Failure("Staff member not found.");

        // Lists every slot in the term where this staff member teaches the subject, across all
        // classes, ordered by day and then by the period's Order.
        var entries = await _db.TimetableSlots
            .Where(s => s.SchoolId == schoolId && s.TermId == termId && s.ClassSubject.TeacherId == staffId)
            .OrderBy(s => s.DayOfWeek)
            .ThenBy(s => s.TimetablePeriod.Order)
            .Select(s => new MyScheduleEntryDto
            {
                DayOfWeek = s.DayOfWeek,
                PeriodName = s.TimetablePeriod.Name,
                StartTime = s.TimetablePeriod.StartTime,
                EndTime = s.TimetablePeriod.EndTime,
                ClassRoomId = s.ClassRoomId,
                ClassName = s.ClassRoom.ClassName,
                SubjectName = s.ClassSubject.Subject.SubjectName,
                RoomLabel = s.RoomLabel
            })
            .ToListAsync(cancellationToken);

        return Result<List<MyScheduleEntryDto>>.Success(entries);
    }

    public async Task<Result<List<TimetableSlotDto>>> GetClassTimetableAsync(
        Guid schoolId, Guid classRoomId, Guid termId, CancellationToken cancellationToken = default)
    {
        var classRoom = await _db.ClassRooms.FirstOrDefaultAsync(
            c => c.Id == classRoomId && c.SchoolId == schoolId, cancellationToken);
        if (classRoom is null)
            return Result<List<TimetableSlotDto>>.Failure("Class not found.");

        return Result<List<TimetableSlotDto>>.Success(
            await LoadSlotDtosAsync(classRoomId, termId, isGenerated: false, cancellationToken));
    }

    /// <summary>
    /// Formats as a 12-hour time with AM/PM, e.g. 14:05 becomes "2:05 PM".
    /// </summary>
    private static string FormatTime(TimeOnly time) => time.ToString("h:mm tt");

    private async Task<byte[]?> GetSchoolLogoAsync(School school, CancellationToken cancellationToken)
    {
        // A school with no logo URL gets null without touching the cache or file store.
        if (string.IsNullOrWhiteSpace(school.LogoUrl))
            return null;

        // The cache key includes the school id so each school's logo is cached separately.
        var cacheKey = $"timetable-pdf-logo:{school.Id}";
        var cached = await _cache.GetAsync<byte[]>(cacheKey, cancellationToken);
        if (cached is not null)
            return cached;

        var logo = await _files.DownloadAsync(school.LogoUrl, cancellationToken);
        // Only a successful download is cached for five minutes; a null result is not cached, so
        // the next call tries the download again.
        if (logo is not null)
            await _cache.SetAsync(cacheKey, logo, TimeSpan.FromMinutes(5), cancellationToken);

        return logo;
    }

    private async Task<List<TimetableSlotDto>> LoadSlotDtosAsync(Guid classRoomId, Guid termId, bool isGenerated, CancellationToken cancellationToken)
    {
        return await _db.TimetableSlots
            .Where(s => s.ClassRoomId == classRoomId && s.TermId == termId)
            .Select(s => new TimetableSlotDto
            {
                Id = s.Id,
                DayOfWeek = s.DayOfWeek,
                TimetablePeriodId = s.TimetablePeriodId,
                PeriodName = s.TimetablePeriod!.Name,
                PeriodStartTime = s.TimetablePeriod.StartTime,
                PeriodEndTime = s.TimetablePeriod.EndTime,
                ClassSubjectId = s.ClassSubjectId,
                SubjectName = s.ClassSubject.Subject.SubjectName,
                TeacherName = s.ClassSubject.Teacher == null ? null : s.ClassSubject.Teacher.FirstName + " " + s.ClassSubject.Teacher.LastName,
                RoomLabel = s.RoomLabel,
                IsGenerated = isGenerated
            })
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Both lookups must contain the slot's subject and period ids; the indexers throw
    /// KeyNotFoundException otherwise.
    /// </summary>
    private static TimetableSlotDto ToSlotDto(
        TimetableSlot slot,
        Dictionary<Guid, ClassSubject> subjectLookup,
        Dictionary<Guid, TimetablePeriod> periodLookup,
        bool isGenerated)
    {
        var classSubject = subjectLookup[slot.ClassSubjectId];
        var period = periodLookup[slot.TimetablePeriodId];

        return new TimetableSlotDto
        {
            Id = slot.Id,
            DayOfWeek = slot.DayOfWeek,
            TimetablePeriodId = slot.TimetablePeriodId,
            PeriodName = period.Name,
            PeriodStartTime = period.StartTime,
            PeriodEndTime = period.EndTime,
            ClassSubjectId = slot.ClassSubjectId,
            SubjectName = classSubject.Subject.SubjectName,
            TeacherName = classSubject.Teacher is null ? null : classSubject.Teacher.FirstName + " " + classSubject.Teacher.LastName,
            RoomLabel = slot.RoomLabel,
            IsGenerated = isGenerated
        };
    }
}
