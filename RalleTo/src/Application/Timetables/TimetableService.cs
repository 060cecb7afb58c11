/*
 * Manages a school's timetables: period structures (groups of periods), the periods in each one,
 * which structure a class uses, the teacher and weekly count of each class subject, and the
 * per-term grid of slots that put a class subject on a day and period. Lookups are scoped to the
 * given school id, and most methods return a Result that carries a failure message for not-found
 * or invalid input. Saving, clash checking and copying share FindTeacherClashesAsync, and
 * generating uses the same busy-teacher test, so a teacher is never booked in two classes in the
 * same term cell. CopyGridAsync and GenerateAsync only return proposals, and SaveGridAsync is the
 * method that writes slots, replacing a class's whole grid for a term. GetGridPdfAsync reads the
 * saved grid, lays it out as period rows and day columns, and renders a PDF with the school's
 * branding and a logo cached for five minutes.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Domain.Entities;
using RalleTo.Application.Assessments;
using EvvoRix.Reports;

namespace RalleTo.Application.Timetables;

public partial class TimetableService : ITimetableService
{
    /// <summary>
    /// The database context behind every query and save. Edits made to entities loaded through it
    /// are written by the next SaveChangesAsync call, which is how the update methods persist
    /// changes without an explicit Update.
    /// </summary>
    private readonly IApplicationDbContext _db;
    /// <summary>
    /// Used only to download the school logo for the PDF.
    /// </summary>
    private readonly IFileProxyService _files;
    /// <summary>
    /// Holds downloaded logo bytes per school, so repeated PDF prints within five minutes skip the
    /// download.
    /// </summary>
    private readonly IAppCache _cache;

    public TimetableService(IApplicationDbContext db, IFileProxyService files, IAppCache cache)
    {
        _db = db;
        _files = files;
        _cache = cache;
    }

    /// <summary>
    /// Lists the school's period structures by name, each with the number of classes pointing at
    /// it. The count is a subquery inside the projection, so the whole list comes back from one
    /// database query rather than one query per group.
    /// </summary>
    public async Task<List<TimetablePeriodGroupDto>> GetPeriodGroupsAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        return await _db.TimetablePeriodGroups
            .Where(g => g.SchoolId == schoolId)
            .OrderBy(g => g.Name)
            .Select(g => new TimetablePeriodGroupDto
            {
                Id = g.Id,
                Name = g.Name,
                ClassRoomCount = _db.ClassRooms.Count(c => c.TimetablePeriodGroupId == g.Id)
            })
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// The name is trimmed before both the blank check and the uniqueness check, and both sides are
    /// lowercased, so "  Main " is rejected when "main" already exists in the same school. A new
    /// group cannot have classes yet, so ClassRoomCount is reported as 0 without a query.
    /// </summary>
    public async Task<Result<TimetablePeriodGroupDto>> CreatePeriodGroupAsync(Guid schoolId, SaveTimetablePeriodGroupRequest request, CancellationToken cancellationToken = default)
    {
        var name = request.Name.Trim();
        if (string.IsNullOrWhiteSpace(name))
            return Result<TimetablePeriodGroupDto>.Failure("Name is required.");

        if (await _db.TimetablePeriodGroups.AnyAsync(g => g.SchoolId == schoolId && g.Name.ToLower() == name.ToLower(), cancellationToken))
            return Result<TimetablePeriodGroupDto>.Failure("A period structure with this name already exists.");

        var group = new TimetablePeriodGroup { SchoolId = schoolId, Name = name };
        _db.TimetablePeriodGroups.Add(group);
        await _db.SaveChangesAsync(cancellationToken);

        return Result<TimetablePeriodGroupDto>.Success(new TimetablePeriodGroupDto { Id = group.Id, Name = group.Name, ClassRoomCount = 0 });
    }

    /// <summary>
    /// Uses the same trim and case-insensitive uniqueness rules as create, but excludes the group's
    /// own row, so renaming "Main" to "MAIN" is allowed.
    /// </summary>
    public async Task<Result<TimetablePeriodGroupDto>> UpdatePeriodGroupAsync(Guid schoolId, Guid groupId, SaveTimetablePeriodGroupRequest request, CancellationToken cancellationToken = default)
    {
        var group = await _db.TimetablePeriodGroups.FirstOrDefaultAsync(g => g.Id == groupId && g.SchoolId == schoolId, cancellationToken);
        if (group == null) return Result<TimetablePeriodGroupDto>.Failure("Period structure not found.");

        var name = request.Name.Trim();
        if (string.IsNullOrWhiteSpace(name))
            return Result<TimetablePeriodGroupDto>.Failure("Name is required.");

        if (await _db.TimetablePeriodGroups.AnyAsync(g => g.SchoolId == schoolId && g.Id != groupId && g.Name.ToLower() == name.ToLower(), cancellationToken))
            return Result<TimetablePeriodGroupDto>.Failure("A period structure with this name already exists.");

        // UpdatedAt is set by hand in UTC, as in every other update in this service.
        group.Name = name;
        group.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        // The class count is read after saving because a renamed group, unlike a new one, may
        // already be in use.
        var count = await _db.ClassRooms.CountAsync(c => c.TimetablePeriodGroupId == groupId, cancellationToken);
        return Result<TimetablePeriodGroupDto>.Success(new TimetablePeriodGroupDto { Id = group.Id, Name = group.Name, ClassRoomCount = count });
    }

    /// <summary>
    /// Refuses to delete while any class still points at the group, so this path never leaves a
    /// class referring to a removed structure. The periods inside the group are not checked by this
    /// method.
    /// </summary>
    public async Task<Result> DeletePeriodGroupAsync(Guid schoolId, Guid groupId, CancellationToken cancellationToken = default)
    {
        var group = await _db.TimetablePeriodGroups.FirstOrDefaultAsync(g => g.Id == groupId && g.SchoolId == schoolId, cancellationToken);
        if (group == null) return Result.Failure("Period structure not found.");

        var inUse = await _db.ClassRooms.AnyAsync(c => c.TimetablePeriodGroupId == groupId, cancellationToken);
        if (inUse) return Result.Failure("One or more classes still use this period structure - reassign them first.");

        _db.TimetablePeriodGroups.Remove(group);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Checks that the group belongs to the school first, because the period query below filters
    /// only by group id. Results are sorted by Order, ascending.
    /// </summary>
    public async Task<Result<List<TimetablePeriodDto>>> GetPeriodsAsync(Guid schoolId, Guid groupId, CancellationToken cancellationToken = default)
    {
        var groupExists = await _db.TimetablePeriodGroups.AnyAsync(g => g.Id == groupId && g.SchoolId == schoolId, cancellationToken);
        if (!groupExists) return Result<List<TimetablePeriodDto>>.Failure("Period structure not found.");

        var periods = await _db.TimetablePeriods
            .Where(p => p.TimetablePeriodGroupId == groupId)
            .OrderBy(p => p.Order)
            .Select(p => ToDto(p))
            .ToListAsync(cancellationToken);

        return Result<List<TimetablePeriodDto>>.Success(periods);
    }

    /// <summary>
    /// Once ValidatePeriod passes, Order and times are stored as sent. Other periods in the group
    /// are not consulted for overlapping times or repeated Order values.
    /// </summary>
    public async Task<Result<TimetablePeriodDto>> CreatePeriodAsync(Guid schoolId, Guid groupId, SaveTimetablePeriodRequest request, CancellationToken cancellationToken = default)
    {
        var groupExists = await _db.TimetablePeriodGroups.AnyAsync(g => g.Id == groupId && g.SchoolId == schoolId, cancellationToken);
        if (!groupExists) return Result<TimetablePeriodDto>.Failure("Period structure not found.");

        var error = ValidatePeriod(request);
        if (error != null) return Result<TimetablePeriodDto>.Failure(error);

        // SchoolId is stored on the period itself, and UpdatePeriodAsync and DeletePeriodAsync
        // filter on it directly without joining the group.
        var period = new TimetablePeriod
        {
            SchoolId = schoolId,
            TimetablePeriodGroupId = groupId,
            Name = request.Name.Trim(),
            StartTime = request.StartTime,
            EndTime = request.EndTime,
            Order = request.Order,
            IsTeachingPeriod = request.IsTeachingPeriod
        };

        _db.TimetablePeriods.Add(period);
        await _db.SaveChangesAsync(cancellationToken);
        return Result<TimetablePeriodDto>.Success(ToDto(period));
    }

    /// <summary>
    /// A period's group is fixed. An update can change its name, times, order and teaching flag,
    /// but it cannot move the period to another group.
    /// </summary>
    public async Task<Result<TimetablePeriodDto>> UpdatePeriodAsync(Guid schoolId, Guid periodId, SaveTimetablePeriodRequest request, CancellationToken cancellationToken = default)
    {
        var period = await _db.TimetablePeriods.FirstOrDefaultAsync(p => p.Id == periodId && p.SchoolId == schoolId, cancellationToken);
        if (period == null) return Result<TimetablePeriodDto>.Failure("Period not found.");

        var error = ValidatePeriod(request);
        if (error != null) return Result<TimetablePeriodDto>.Failure(error);

        // Converting a teaching period into a break or lunch period while slots already sit on it would orphan them
        // silently - refuse rather than guess, the user has to clear those slots first.
        if (!request.IsTeachingPeriod && period.IsTeachingPeriod
            && await _db.TimetableSlots.AnyAsync(s => s.TimetablePeriodId == periodId, cancellationToken))
        {
            return Result<TimetablePeriodDto>.Failure("This period already has subjects scheduled in it - remove them before turning it into a non-teaching period.");
        }

        // Every editable field is overwritten from the request, so callers must send the full
        // period and not only the fields that changed.
        period.Name = request.Name.Trim();
        period.StartTime = request.StartTime;
        period.EndTime = request.EndTime;
        period.Order = request.Order;
        period.IsTeachingPeriod = request.IsTeachingPeriod;
        period.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return Result<TimetablePeriodDto>.Success(ToDto(period));
    }

    /// <summary>
    /// Deletion is blocked while any slot, in any class or term, still refers to this period.
    /// </summary>
    public async Task<Result> DeletePeriodAsync(Guid schoolId, Guid periodId, CancellationToken cancellationToken = default)
    {
        var period = await _db.TimetablePeriods.FirstOrDefaultAsync(p => p.Id == periodId && p.SchoolId == schoolId, cancellationToken);
        if (period == null) return Result.Failure("Period not found.");

        var inUse = await _db.TimetableSlots.AnyAsync(s => s.TimetablePeriodId == periodId, cancellationToken);
        if (inUse) return Result.Failure("This period has subjects scheduled in it - remove them first.");

        _db.TimetablePeriods.Remove(period);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Returns the first error message, or null when the request is valid. Times compare as
    /// time-of-day values, so 10:00 to 10:00 fails, and a period crossing midnight such as 23:00 to
    /// 00:30 also fails because its end sorts before its start.
    /// </summary>
    private static string? ValidatePeriod(SaveTimetablePeriodRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.Name)) return "Name is required.";
        if (request.EndTime <= request.StartTime) return "End time must be after start time.";

        return null;
    }

    /// <summary>
    /// A plain mapping shared by the period list query and by the create and update results.
    /// </summary>
    private static TimetablePeriodDto ToDto(TimetablePeriod p) => new()
    {
        Id = p.Id,
        TimetablePeriodGroupId = p.TimetablePeriodGroupId,
        Name = p.Name,
        StartTime = p.StartTime,
        EndTime = p.EndTime,
        Order = p.Order,
        IsTeachingPeriod = p.IsTeachingPeriod
    };

    /// <summary>
    /// Assigning the same group again, or giving a class its first group, always passes the slot
    /// check. Only a switch between two different groups is refused, and only when the class has
    /// slots in any term.
    /// </summary>
    public async Task<Result> SetClassPeriodGroupAsync(Guid schoolId, Guid classRoomId, SetClassPeriodGroupRequest request, CancellationToken cancellationToken = default)
    {
        var classRoom = await _db.ClassRooms.FirstOrDefaultAsync(c => c.Id == classRoomId && c.SchoolId == schoolId, cancellationToken);
        if (classRoom == null) return Result.Failure("Class not found.");

        var groupExists = await _db.TimetablePeriodGroups.AnyAsync(g => g.Id == request.TimetablePeriodGroupId && g.SchoolId == schoolId, cancellationToken);
        if (!groupExists) return Result.Failure("Period structure not found.");

        // Switching to a genuinely different structure while slots already sit against the old one would orphan them silently.
        if (classRoom.TimetablePeriodGroupId is { } currentGroupId && currentGroupId != request.TimetablePeriodGroupId
            && await _db.TimetableSlots.AnyAsync(s => s.ClassRoomId == classRoomId, cancellationToken))
        {
            return Result.Failure("This class already has a timetable built against its current period structure - clear it before switching structures.");
        }

        classRoom.TimetablePeriodGroupId = request.TimetablePeriodGroupId;
        classRoom.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Success carries null when the class has no structure yet, so callers must tell a null value
    /// apart from a failure.
    /// </summary>
    public async Task<Result<Guid?>> GetClassPeriodGroupAsync(Guid schoolId, Guid classRoomId, CancellationToken cancellationToken = default)
    {
        var classRoom = await _db.ClassRooms.FirstOrDefaultAsync(c => c.Id == classRoomId && c.SchoolId == schoolId, cancellationToken);
        if (classRoom == null) return Result<Guid?>.Failure("Class not found.");

        return Result<Guid?>.Success(classRoom.TimetablePeriodGroupId);
    }

    /// <summary>
    /// The teacher name is built inside the query with a null guard, so a subject with no teacher
    /// yields a null name rather than a stray space. Rows are sorted by subject name after
    /// projection.
    /// </summary>
    public async Task<Result<List<ClassSubjectTeacherDto>>> GetClassSubjectTeachersAsync(Guid schoolId, Guid classRoomId, CancellationToken cancellationToken = default)
    {
        var classRoom = await _db.ClassRooms.FirstOrDefaultAsync(c => c.Id == classRoomId && c.SchoolId == schoolId, cancellationToken);
        if (classRoom == null) return Result<List<ClassSubjectTeacherDto>>.Failure("Class not found.");

        var subjects = await _db.ClassSubjects
            .Where(cs => cs.ClassRoomId == classRoomId && cs.SchoolId == schoolId)
            .Select(cs => new ClassSubjectTeacherDto
            {
                ClassSubjectId = cs.Id,
                SubjectId = cs.SubjectId,
                SubjectName = cs.Subject.SubjectName,
                TeacherId = cs.TeacherId,
                TeacherName = cs.Teacher == null ? null : cs.Teacher.FirstName + " " + cs.Teacher.LastName,
                WeeklyFrequency = cs.WeeklyFrequency
            })
            .OrderBy(cs => cs.SubjectName)
            .ToListAsync(cancellationToken);

        return Result<List<ClassSubjectTeacherDto>>.Success(subjects);
    }

    /// <summary>
    /// A null TeacherId clears the assignment. A given id must name a staff member of the same
    /// school. The staff row is loaded only to check it and to build the returned name, and Subject
    /// is included because the result reads its name.
    /// </summary>
    public async Task<Result<ClassSubjectTeacherDto>> SetTeacherAsync(Guid schoolId, Guid classSubjectId, SetClassSubjectTeacherRequest request, CancellationToken cancellationToken = default)
    {
        var classSubject = await _db.ClassSubjects.Include(cs => cs.Subject).FirstOrDefaultAsync(cs => cs.Id == classSubjectId && cs.SchoolId == schoolId, cancellationToken);
        if (classSubject == null) return Result<ClassSubjectTeacherDto>.Failure("Class subject not found.");

        Staff? teacher = null;
        if (request.TeacherId is { } teacherId)
        {
            teacher = await _db.Staff.FirstOrDefaultAsync(s => s.Id == teacherId && s.SchoolId == schoolId, cancellationToken);
            if (teacher == null) return Result<ClassSubjectTeacherDto>.Failure("Staff member not found.");
        }

        classSubject.TeacherId = request.TeacherId;
        classSubject.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        return Result<ClassSubjectTeacherDto>.Success(new ClassSubjectTeacherDto
        {
            ClassSubjectId = classSubject.Id,
            SubjectId = classSubject.SubjectId,
            SubjectName = classSubject.Subject.SubjectName,
            TeacherId = classSubject.TeacherId,
            TeacherName = teacher == null ? null : $"{teacher.FirstName} {teacher.LastName}",
            WeeklyFrequency = classSubject.WeeklyFrequency
        });
    }

    /// <summary>
    /// The 1 to 20 bound is checked before any database access, so an out-of-range value fails even
    /// for an unknown class subject. Teacher is included here because the returned name comes from
    /// that navigation, not from a separate lookup.
    /// </summary>
    public async Task<Result<ClassSubjectTeacherDto>> SetWeeklyFrequencyAsync(Guid schoolId, Guid classSubjectId, SetClassSubjectWeeklyFrequencyRequest request, CancellationToken cancellationToken = default)
    {
        if (request.WeeklyFrequency < 1 || request.WeeklyFrequency > 20)
            return Result<ClassSubjectTeacherDto>.Failure("Weekly frequency must be between 1 and 20.");

        var classSubject = await _db.ClassSubjects.Include(cs => cs.Subject).Include(cs => cs.Teacher)
            .FirstOrDefaultAsync(cs => cs.Id == classSubjectId && cs.SchoolId == schoolId, cancellationToken);
        if (classSubject == null) return Result<ClassSubjectTeacherDto>.Failure("Class subject not found.");

        classSubject.WeeklyFrequency = request.WeeklyFrequency;
        classSubject.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        return Result<ClassSubjectTeacherDto>.Success(new ClassSubjectTeacherDto
        {
            ClassSubjectId = classSubject.Id,
            SubjectId = classSubject.SubjectId,
            SubjectName = classSubject.Subject.SubjectName,
            TeacherId = classSubject.TeacherId,
            TeacherName = classSubject.Teacher == null ? null : $"{classSubject.Teacher.FirstName} {classSubject.Teacher.LastName}",
            WeeklyFrequency = classSubject.WeeklyFrequency
        });
    }

    /// <summary>
    /// Reads the saved slots for one class and term. The term itself is not looked up, so an
    /// unknown term id simply yields an empty list.
    /// </summary>
    public async Task<Result<List<TimetableSlotDto>>> GetGridAsync(Guid schoolId, Guid classRoomId, Guid termId, CancellationToken cancellationToken = default)
    {
        var classRoom = await _db.ClassRooms.FirstOrDefaultAsync(c => c.Id == classRoomId && c.SchoolId == schoolId, cancellationToken);
        if (classRoom == null) return Result<List<TimetableSlotDto>>.Failure("Class not found.");

        return Result<List<TimetableSlotDto>>.Success(await LoadSlotDtosAsync(classRoomId, termId, false, cancellationToken));
    }

    /// <summary>
    /// Replaces the class's whole grid for one term with the request's slots. Every check runs
    /// before anything is removed, so a rejected save leaves the stored grid as it was.
    /// </summary>
    public async Task<Result<List<TimetableSlotDto>>> SaveGridAsync(
        Guid schoolId, Guid classRoomId, SaveTimetableGridRequest request, CancellationToken cancellationToken = default)
    {
        var classRoom = await _db.ClassRooms.FirstOrDefaultAsync(
            c => c.Id == classRoomId && c.SchoolId == schoolId, cancellationToken);
        if (classRoom is null)
            return Result<List<TimetableSlotDto>>.Failure("Class not found.");
        // The pattern binds the class's group id, which the period check further down needs.
        if (classRoom.TimetablePeriodGroupId is not { } groupId)
            return Result<List<TimetableSlotDto>>.Failure(
                "Assign this class a period structure before building its timetable.");

        var term = await _db.Terms.FirstOrDefaultAsync(
            t => t.Id == request.TermId && t.SchoolId == schoolId, cancellationToken);
        if (term is null)
            return Result<List<TimetableSlotDto>>.Failure("Term not found.");

        // A class has exactly one subject in any given period — two placements can't share a cell.
        var seenCells = new HashSet<(int DayOfWeek, Guid TimetablePeriodId)>();
        // Example: two placements on day 1 in period P fail at the second Add, while the same
        // period on days 1 and 2 passes.
        foreach (var placement in request.Slots)
        {
            if (!seenCells.Add((placement.DayOfWeek, placement.TimetablePeriodId)))
                return Result<List<TimetableSlotDto>>.Failure("This class has more than one subject placed in the same period.");
        }

        // Ids are de-duplicated so the count comparison can work: three slots of one subject give
        // one id and one matching row. Any id missing from the result belongs to another class or
        // school, or does not exist.
        var classSubjectIds = request.Slots.Select(s => s.ClassSubjectId).Distinct().ToList();
        var classSubjects = await _db.ClassSubjects
            .Where(cs => classSubjectIds.Contains(cs.Id) && cs.ClassRoomId == classRoomId && cs.SchoolId == schoolId)
            .ToDictionaryAsync(cs => cs.Id, cancellationToken);
        if (classSubjects.Count != classSubjectIds.Count)
            return Result<List<TimetableSlotDto>>.Failure("One or more subjects are invalid for this class.");
        // Rejecting subjects without a teacher here means every placement that reaches
        // FindTeacherClashesAsync has a teacher to compare.
        if (classSubjects.Values.Any(cs => cs.TeacherId is null))
            return Result<List<TimetableSlotDto>>.Failure("Every subject placed in the timetable must have a teacher assigned first.");

        // Periods must belong to the class's current structure. A period from another group, even
        // one in the same school, makes the count check fail.
        var periodIds = request.Slots.Select(s => s.TimetablePeriodId).Distinct().ToList();
        var periods = await _db.TimetablePeriods
            .Where(p => periodIds.Contains(p.Id) && p.TimetablePeriodGroupId == groupId)
            .ToDictionaryAsync(p => p.Id, cancellationToken);
        if (periods.Count != periodIds.Count)
            return Result<List<TimetableSlotDto>>.Failure("One or more periods are invalid for this class's period structure.");
        if (periods.Values.Any(p => !p.IsTeachingPeriod))
            return Result<List<TimetableSlotDto>>.Failure("A subject can't be placed in a non-teaching period (e.g. a break).");

        // A clash with another class's slots in this term blocks the save, and the failure carries
        // one message per clashing placement.
        var clashes = await FindTeacherClashesAsync(request.TermId, classRoomId, request.Slots, classSubjects, cancellationToken);
        if (clashes.Count > 0)
            return Result<List<TimetableSlotDto>>.Failure(clashes.Select(c => c.Message).ToArray());

        // Removing the old slots and adding the new ones are both committed by the single
        // SaveChangesAsync call below, so the swap is stored together.
        var existing = await _db.TimetableSlots
            .Where(s => s.ClassRoomId == classRoomId && s.TermId == request.TermId)
            .ToListAsync(cancellationToken);
        _db.TimetableSlots.RemoveRange(existing);

        foreach (var placement in request.Slots)
        {
            // Blank room labels become null and other labels are trimmed, so "  " is stored as no
            // room and " Lab 2 " as "Lab 2".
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
        // The result is read back from the database so that it carries the joined period, subject
        // and teacher names.
        return Result<List<TimetableSlotDto>>.Success(await LoadSlotDtosAsync(classRoomId, request.TermId, isGenerated: false, cancellationToken));
    }

    /// <summary>
    /// Checks a draft grid without failing on its contents. Unknown subjects, subjects of other
    /// classes and subjects with no teacher are dropped silently, and the rest are tested for
    /// clashes. Unlike SaveGridAsync, this method does not validate the term or the periods, and it
    /// does not reject two placements in one cell.
    /// </summary>
    public async Task<Result<List<TimetableConflictDto>>> CheckClashesAsync(
        Guid schoolId, Guid classRoomId, CheckTimetableClashesRequest request, CancellationToken cancellationToken = default)
    {
        var classRoom = await _db.ClassRooms.FirstOrDefaultAsync(
            c => c.Id == classRoomId && c.SchoolId == schoolId, cancellationToken);
        if (classRoom is null)
            return Result<List<TimetableConflictDto>>.Failure("Class not found.");

        var classSubjectIds = request.Slots.Select(s => s.ClassSubjectId).Distinct().ToList();
        var classSubjects = await _db.ClassSubjects
            .Where(cs => classSubjectIds.Contains(cs.Id) && cs.ClassRoomId == classRoomId && cs.SchoolId == schoolId && cs.TeacherId != null)
            .ToDictionaryAsync(cs => cs.Id, cancellationToken);

        // This filter is needed because FindTeacherClashesAsync indexes the dictionary directly
        // and would throw KeyNotFoundException for an id that is not in it.
        var validPlacements = request.Slots.Where(s => classSubjects.ContainsKey(s.ClassSubjectId)).ToList();
        return Result<List<TimetableConflictDto>>.Success(
            await FindTeacherClashesAsync(request.TermId, classRoomId, validPlacements, classSubjects, cancellationToken));
    }

    /// <summary>
    /// Builds one teacher's week for a term from every class's slots whose class subject that staff
    /// member teaches, sorted by day and then by period order. The teacher is found through the
    /// class subject, so reassigning a subject's teacher moves all of its slots to the new
    /// teacher's schedule.
    /// </summary>
    public async Task<Result<List<MyScheduleEntryDto>>> GetMyScheduleAsync(
        Guid schoolId, Guid staffId, Guid termId, CancellationToken cancellationToken = default)
    {
        var staff = await _db.Staff.FirstOrDefaultAsync(s => s.Id == staffId && s.SchoolId == schoolId, cancellationToken);
        if (staff is null)
            return Result<List<MyScheduleEntryDto>>.Failure("Staff member not found.");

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

    /// <summary>
    /// Returns the same data as GetGridAsync: saved slots only, each marked as not generated.
    /// </summary>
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
    /// Formats time on a 12-hour clock with the current culture's AM/PM designator, so 13:05
    /// becomes "1:05 PM" under an English culture.
    /// </summary>
    private static string FormatTime(TimeOnly time) => time.ToString("h:mm tt");

    /// <summary>
    /// Returns null when the school has no logo URL or the download yields nothing. Only a non-null
    /// download is cached, for five minutes under a per-school key. A missing file is therefore
    /// retried on the next print, and a changed logo can take up to five minutes to appear.
    /// </summary>
    private async Task<byte[]?> GetSchoolLogoAsync(School school, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(school.LogoUrl))
            return null;

        var cacheKey = $"timetable-pdf-logo:{school.Id}";
        var cached = await _cache.GetAsync<byte[]>(cacheKey, cancellationToken);
        if (cached is not null)
            return cached;

        var logo = await _files.DownloadAsync(school.LogoUrl, cancellationToken);
        if (logo is not null)
            await _cache.SetAsync(cacheKey, logo, TimeSpan.FromMinutes(5), cancellationToken);

        return logo;
    }

    /// <summary>
    /// A shared projection of a class's saved slots for one term; isGenerated is copied onto every
    /// row, and every caller in this service passes false. Names are read through navigations
    /// inside the query, so no Include is needed.
    /// </summary>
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
    /// The in-memory counterpart of LoadSlotDtosAsync, for slots that have not been saved. Both
    /// lookups must contain every slot's class subject and period, or the indexer throws. The class
    /// subject must have Subject loaded, and Teacher too if a name is wanted.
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

    /// <summary>
    /// Proposes copying a class's grid from one term into another and returns the combined result
    /// without saving it. Each source slot is matched to the destination by subject, then checked
    /// in order: subject taught, teacher assigned, period still a teaching period of the current
    /// structure, cell free. The first failing check gives the reason that is reported.
    /// </summary>
    public async Task<Result<CopyTimetableResultDto>> CopyGridAsync(Guid schoolId, Guid classRoomId, CopyTimetableGridRequest request, CancellationToken cancellationToken = default)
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

        // The destination term is loaded in full because its academic year selects the class
        // subjects below, while the source term only needs to exist.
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

        // Only the cell, room and subject are kept from each source slot. The source class-subject
        // id is dropped because the destination uses its own class-subject rows.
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
        // Keyed by subject id, so a slot is matched through the subject it teaches. For example,
        // Maths in the source maps to this class's Maths row for the destination year, whatever
        // that row's id is.
        var destinationBySubject = destinationClassSubjects.ToDictionary(cs => cs.SubjectId);

        // All periods of the current structure are loaded, teaching or not, because copied rows
        // read names and times from them. Only the teaching ones are accepted as targets.
        var destinationPeriods = await _db.TimetablePeriods
            .Where(p => p.TimetablePeriodGroupId == classRoom!.TimetablePeriodGroupId)
            .ToDictionaryAsync(p => p.Id, cancellationToken);
        var destinationTeachingPeriodIds = destinationPeriods.Values
            .Where(p => p.IsTeachingPeriod)
            .Select(p => p.Id)
            .ToHashSet();
        // These are the cells already filled in the destination term. The copy never overwrites
        // them and reports the colliding source slot instead.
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

        // The placements are rebuilt in the shape FindTeacherClashesAsync expects, along with a
        // lookup that holds only the class subjects being copied.
        var newPlacements = toCopy
            .Select(c => new TimetableSlotPlacement { DayOfWeek = c.DayOfWeek, TimetablePeriodId = c.TimetablePeriodId, ClassSubjectId = c.ClassSubject.Id, RoomLabel = c.RoomLabel })
            .ToList();
        var classSubjectById = toCopy
            .DistinctBy(c => c.ClassSubject.Id)
            .ToDictionary(c => c.ClassSubject.Id, c => c.ClassSubject);

        // A resolvable slot that would double-book its teacher is still copied, but flagged.
        var clashes = await FindTeacherClashesAsync(request.DestinationTermId, classRoomId, newPlacements, classSubjectById, cancellationToken);
        // Keyed by cell plus class subject, which matches the way each copied row looks up its own
        // clash.
        var clashLookup = clashes.ToDictionary(c => (c.DayOfWeek, c.TimetablePeriodId, c.ClassSubjectId));

        // Copied rows carry no saved Id because nothing is written. IsCopied marks them for the
        // caller, and any clash message is attached to the row itself.
        var copied = toCopy
            .Select(c => new TimetableSlotDto
            {
                DayOfWeek = c.DayOfWeek,
                TimetablePeriodId = c.TimetablePeriodId,
                PeriodName = destinationPeriods[c.TimetablePeriodId].Name,
                PeriodStartTime = destinationPeriods[c.TimetablePeriodId].StartTime,
                PeriodEndTime = destinationPeriods[c.TimetablePeriodId].EndTime,
                ClassSubjectId = c.ClassSubject.Id,
                SubjectName = c.ClassSubject.Subject!.SubjectName,
                TeacherName = c.ClassSubject.Teacher is null ? null : c.ClassSubject.Teacher.FirstName + " " + c.ClassSubject.Teacher.LastName,
                RoomLabel = c.RoomLabel,
                IsCopied = true,
                HasConflict = clashLookup.ContainsKey((c.DayOfWeek, c.TimetablePeriodId, c.ClassSubject.Id)),
                ConflictMessage = clashLookup.TryGetValue((c.DayOfWeek, c.TimetablePeriodId, c.ClassSubject.Id), out var clash) ? clash.Message : null
            })
            .ToList();

        // Returned rather than saved. Everything already placed in the destination term is
        // included alongside the copied slots.
        var existing = await LoadSlotDtosAsync(classRoomId, request.DestinationTermId, false, cancellationToken);

        // Existing destination slots come first in the list, followed by the copied ones.
        return Result<CopyTimetableResultDto>.Success(new CopyTimetableResultDto
        {
            Slots = existing.Concat(copied).ToList(),
            Unresolved = unresolved
        });
    }

    /// <summary>
    /// For each placement, looks for a slot in another class, in the same term, day and period,
    /// taught by the same teacher. Slots of the excluded class are left out, so the class being
    /// edited never clashes with its own stored grid. Every placement's ClassSubjectId must be a
    /// key in classSubjectsById. Only the first match is reported, so a placement yields at most
    /// one conflict.
    /// </summary>
    private async Task<List<TimetableConflictDto>> FindTeacherClashesAsync(
        Guid termId,
        Guid excludeClassRoomId,
        IReadOnlyList<TimetableSlotPlacement> placements,
        IReadOnlyDictionary<Guid, ClassSubject> classSubjectsById,
        CancellationToken cancellationToken)
    {
        var teacherIds = placements
            .Select(p =>
            {
                var cs = classSubjectsById[p.ClassSubjectId];
                return cs.TeacherId;
            })
            .Where(id => id.HasValue)
            .Select(id => id!.Value)
            .ToHashSet();
        // Returns an empty list early when no placement has a teacher, which skips the database
        // query.
        if (teacherIds.Count == 0) return new List<TimetableConflictDto>();

        // A single query fetches every slot these teachers have in other classes this term.
        // Matching those slots against the placements then runs in memory.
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
        // Example: a placement on day 2 in period P whose teacher T also has a day-2, period-P
        // slot in class 7B yields one conflict message naming T and 7B.
        foreach (var placement in placements)
        {
            var cs = classSubjectsById[placement.ClassSubjectId];
            if (cs.TeacherId == null) continue;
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

    /// <summary>
    /// Fills the class's empty teaching cells for a term at random, without saving anything, and
    /// reports the subjects it could not fit. It works from what the class needs, the cells still
    /// free and the teachers who are busy elsewhere. It returns the saved and proposed slots
    /// together, plus any shortfalls.
    /// </summary>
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
        // Subjects without a teacher are left out of placement entirely and do not appear among
        // the shortfalls.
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
        // Cells the class already holds this term are never offered to the generator, so existing
        // slots stay as they are.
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
        // Days are numbered 1 to 5, and a cell is free when the class has no slot there. Example:
        // 6 teaching periods with 4 cells already taken gives 30 minus 4, so 26 free cells.
        foreach (var day in Enumerable.Range(1, 5))
            foreach (var period in teachingPeriods)
                if (!occupied.Contains((day, period.Id))) free.Add((day, period.Id));

        // The generator is unseeded, so each call can produce a different proposal.
        var random = new Random();
        // Each count starts less the periods the subject already has, goes down by one per placed
        // period and never below zero, because a subject at zero is skipped.
        var remaining = candidates.ToDictionary(cs => cs.Id,
            cs => Math.Max(0, cs.WeeklyFrequency - existing.Count(s => s.ClassSubjectId == cs.Id)));
        // Maps the cells taken during this run to the class subject placed in each. TryAssign
        // skips any cell already in this map.
        var filledThisRun = new Dictionary<(int day, Guid periodId), Guid>();
        var proposed = new List<TimetableSlot>();

        // Walks the given cells in order. Each cell gets the first candidate, in candidate-list
        // order, that still needs periods and whose teacher is not busy in that cell. A cell where
        // every candidate is finished or busy stays empty. Example: with Maths needing 0 and
        // English needing 2, the next cell goes to English if its teacher is free there, and
        // English drops to 1.
        void TryAssign(IEnumerable<(int day, Guid periodId)> slots)
        {
            foreach (var slot in slots.Where(s => !filledThisRun.ContainsKey(s)))
            {
                foreach (var cs in candidates)
                {
                    if (remaining[cs.Id] == 0) continue;
                    if (busy.Contains((slot.day, slot.periodId, cs.TeacherId!.Value))) continue;

                    proposed.Add(new TimetableSlot
                    {
                        ClassRoomId = classRoomId,
                        TermId = request.TermId,
                        DayOfWeek = slot.day,
                        TimetablePeriodId = slot.periodId,
                        ClassSubjectId = cs.Id,
                    });
                    filledThisRun[slot] = cs.Id;
                    remaining[cs.Id]--;
                    break;
                }
            }
        }

        // The first pass visits every free cell in a shuffled order. That shuffle spreads each
        // subject across the week instead of filling Monday's periods first.
        TryAssign(free.OrderBy(_ => random.Next()));
        TryAssign(free.Where(s => !filledThisRun.ContainsKey(s)).OrderBy(_ => random.Next()));

        // The subject lookup covers all class subjects, not only candidates, because existing
        // slots may use a subject that no longer has a teacher.
        var subjectLookup = classSubjects.ToDictionary(cs => cs.Id);
        var periodLookup = teachingPeriods.ToDictionary(p => p.Id);

        var existingDtos = existing.Select(s => ToSlotDto(s, subjectLookup, periodLookup, isGenerated: false));
        var proposedDtos = proposed.Select(s => ToSlotDto(s, subjectLookup, periodLookup, isGenerated: true));
        // Example: a subject asking for 5 periods, with 1 already saved and 3 placed now, ends at
        // remaining 1 and is reported as Requested 5, Placed 4, because the saved period counts as
        // placed.
        var shortfalls = candidates
            .Where(cs => remaining[cs.Id] > 0)
            .Select(cs => new TimetableGenerationShortfallDto
            {
                ClassSubjectId = cs.Id,
                SubjectName = cs.Subject!.SubjectName,
                Requested = cs.WeeklyFrequency,
                Placed = cs.WeeklyFrequency - remaining[cs.Id],
            })
            .ToList();

        return Result<GenerateTimetableResultDto>.Success(new GenerateTimetableResultDto
        {
            Slots = existingDtos.Concat(proposedDtos).ToList(),
            Shortfalls = shortfalls,
        });
    }

    /// <summary>
    /// Renders the saved grid of one class and term as a PDF named after the class and term. Rows
    /// follow period Order and include non-teaching periods, so breaks appear as rows of their own.
    /// </summary>
    public async Task<Result<TimetablePdfDto>> GetGridPdfAsync(Guid schoolId, Guid classRoomId, Guid termId,
        TimetablePaperSize paperSize = default, CancellationToken cancellationToken = default)
    {
        var classRoom = await _db.ClassRooms.FirstOrDefaultAsync(c => c.Id == classRoomId && c.SchoolId == schoolId, cancellationToken);
        if (classRoom is null)
            return Result<TimetablePdfDto>.Failure("Class not found.");
        if (classRoom.TimetablePeriodGroupId is not { } groupId)
            return Result<TimetablePdfDto>.Failure("Assign this class a period structure before printing its timetable.");

        var term = await _db.Terms.Include(t => t.AcademicYear)
            .FirstOrDefaultAsync(t => t.Id == termId && t.SchoolId == schoolId, cancellationToken);
        if (term is null)
            return Result<TimetablePdfDto>.Failure("Term not found.");

        // Unlike the other lookups, FirstAsync expects the school row to exist and throws when it
        // does not.
        var school = await _db.Schools.FirstAsync(s => s.Id == schoolId, cancellationToken);
        var periods = await _db.TimetablePeriods
            .Where(p => p.TimetablePeriodGroupId == groupId)
            .OrderBy(p => p.Order)
            .ToListAsync(cancellationToken);
        // Slots come from the database rather than from a request, so unsaved copies or generated
        // proposals are never printed.
        var slots = await LoadSlotDtosAsync(classRoomId, termId, isGenerated: false, cancellationToken);

        // Monday to Friday always show; a weekend day shows only when a slot uses it.
        var days = Enumerable.Range(1, 5).Union(slots.Select(s => s.DayOfWeek)).OrderBy(d => d).ToList();
        // Each row maps a day number to the cell for that period. If two slots share a day and
        // period, only the first is shown. With no weekend slots the days are 1 to 5; a slot on
        // day 6 adds a sixth column.
        var rows = periods.Select(p => new TimetableGridPeriodRow
        {
            PeriodName = p.Name,
            TimeRange = $"{FormatTime(p.StartTime)} - {FormatTime(p.EndTime)}",
            IsTeachingPeriod = p.IsTeachingPeriod,
            Cells = slots.Where(s => s.TimetablePeriodId == p.Id)
                .GroupBy(s => s.DayOfWeek)
                .ToDictionary(g => g.Key, g => new TimetableGridCell
                {
                    SubjectName = g.First().SubjectName,
                    TeacherName = g.First().TeacherName,
                    RoomLabel = g.First().RoomLabel
                })
        }).ToList();

        // The builder receives the school branding, the optional logo bytes and the laid-out grid,
        // and returns the file content. paperSize is passed straight through, and it defaults to
        // the enum's default value.
        var content = TimetableGridPdfBuilder.Build(new TimetableGridModel
        {
            SchoolName = school.Name,
            SchoolMotto = school.Motto,
            SchoolAddress = school.Address,
            SchoolPhone = school.Phone,
            SchoolEmail = school.Email,
            SchoolLogo = await GetSchoolLogoAsync(school, cancellationToken),
            PrimaryColor = school.PrimaryColor,
            SecondaryColor = school.SecondaryColor,
            ClassName = classRoom.ClassName,
            AcademicYearName = term.AcademicYear?.Name ?? string.Empty,
            TermName = term.Name,
            Days = days,
            Periods = rows
        }, paperSize);

        // The file name uses the class and term names as stored. For example, class "Grade 4" and
        // term "Term 1" give "Grade 4 Timetable - Term 1.pdf".
        return Result<TimetablePdfDto>.Success(new TimetablePdfDto
        {
            Content = content,
            FileName = $"{classRoom.ClassName} Timetable - {term.Name}.pdf"
        });
    }
}
