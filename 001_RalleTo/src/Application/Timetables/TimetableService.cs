using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Timetables;

public partial class TimetableService : ITimetableService
{
    private readonly IApplicationDbContext _db;
    private readonly IFileProxyService _files;
    private readonly IAppCache _cache;

    public TimetableService(IApplicationDbContext db, IFileProxyService files, IAppCache cache)
    {
        _db = db;
        _files = files;
        _cache = cache;
    }

    public async Task<Result<TimetablePeriodGroupDto>> CreatePeriodGroupAsync(Guid schoolId, SaveTimetablePeriodGroupRequest request, CancellationToken cancellationToken = default)
    {
        // Trimming first means a name of only spaces becomes empty and is rejected, and the
        // trimmed form is what gets stored and compared.
        var name = request.Name.Trim();
        if (string.IsNullOrWhiteSpace(name))
            return Result<TimetablePeriodGroupDto>.Failure("Name is required.");

        // Names are compared case-insensitively within one school, so "Morning" and "morning"
        // clash, while the same name in another school is allowed.
        if (await _db.TimetablePeriodGroups.AnyAsync(g => g.SchoolId == schoolId && g.Name.ToLower() == name.ToLower(), cancellationToken))
            return Result<TimetablePeriodGroupDto>.Failure("A period structure with this name already exists.");

        var group = new TimetablePeriodGroup { SchoolId = schoolId, Name = name };
        _db.TimetablePeriodGroups.Add(group);
        await _db.SaveChangesAsync(cancellationToken);

        // A new group has no classes, so the count is set to zero without a query.
        return Result<TimetablePeriodGroupDto>.Success(new TimetablePeriodGroupDto { Id = group.Id, Name = group.Name, ClassRoomCount = 0 });
    }

    public async Task<Result<TimetablePeriodGroupDto>> UpdatePeriodGroupAsync(Guid schoolId, Guid groupId, SaveTimetablePeriodGroupRequest request, CancellationToken cancellationToken = default)
    {
        var group = await _db.TimetablePeriodGroups.FirstOrDefaultAsync(g => g.Id == groupId && g.SchoolId == schoolId, cancellationToken);
        if (group == null) return Result<TimetablePeriodGroupDto>.Failure("Period structure not found.");

        var name = request.Name.Trim();
        if (string.IsNullOrWhiteSpace(name))
            return Result<TimetablePeriodGroupDto>.Failure("Name is required.");

        // The group's own row is excluded so saving it under its current name, or only changing
        // its casing, is not reported as a duplicate.
        if (await _db.TimetablePeriodGroups.AnyAsync(g => g.SchoolId == schoolId && g.Id != groupId && g.Name.ToLower() == name.ToLower(), cancellationToken))
            return Result<TimetablePeriodGroupDto>.Failure("A period structure with this name already exists.");

        group.Name = name;
        group.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        // The count is taken after the save so the returned DTO reflects classes using this group
        // now, rather than the zero that creation reports.
        var count = await _db.ClassRooms.CountAsync(c => c.TimetablePeriodGroupId == groupId, cancellationToken);
        return Result<TimetablePeriodGroupDto>.Success(new TimetablePeriodGroupDto { Id = group.Id, Name = group.Name, ClassRoomCount = count });
    }

    public async Task<Result> DeletePeriodGroupAsync(Guid schoolId, Guid groupId, CancellationToken cancellationToken = default)
    {
        var group = await _db.TimetablePeriodGroups.FirstOrDefaultAsync(g => g.Id == groupId && g.SchoolId == schoolId, cancellationToken);
        if (group == null) return Result.Failure("Period structure not found.");

        // A group still assigned to any class cannot be removed; classes must be moved to another
        // structure first.
        var inUse = await _db.ClassRooms.AnyAsync(c => c.TimetablePeriodGroupId == groupId, cancellationToken);
        if (inUse) return Result.Failure("One or more classes still use this period structure - reassign them first.");

        _db.TimetablePeriodGroups.Remove(group);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    public async Task<Result<List<TimetablePeriodDto>>> GetPeriodsAsync(Guid schoolId, Guid groupId, CancellationToken cancellationToken = default)
    {
        // The group is looked up with the school id so a caller cannot list another school's
        // periods by guessing a group id.
        var groupExists = await _db.TimetablePeriodGroups.AnyAsync(g => g.Id == groupId && g.SchoolId == schoolId, cancellationToken);
        if (!groupExists) return Result<List<TimetablePeriodDto>>.Failure("Period structure not found.");

        var periods = await _db.TimetablePeriods
            .Where(p => p.TimetablePeriodGroupId == groupId)
            .OrderBy(p => p.Order)
            .Select(p => ToDto(p))
            .ToListAsync(cancellationToken);

        return Result<List<TimetablePeriodDto>>.Success(periods);
    }

    public async Task<Result<TimetablePeriodDto>> CreatePeriodAsync(Guid schoolId, Guid groupId, SaveTimetablePeriodRequest request, CancellationToken cancellationToken = default)
    {
        var groupExists = await _db.TimetablePeriodGroups.AnyAsync(g => g.Id == groupId && g.SchoolId == schoolId, cancellationToken);
        if (!groupExists) return Result<TimetablePeriodDto>.Failure("Period structure not found.");

        var error = ValidatePeriod(request);
        if (error != null) return Result<TimetablePeriodDto>.Failure(error);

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

    public async Task<Result<TimetablePeriodDto>> UpdatePeriodAsync(Guid schoolId, Guid periodId, SaveTimetablePeriodRequest request, CancellationToken cancellationToken = default)
    {
        // The school id filter makes a period from another school look the same as a missing one.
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

        period.Name = request.Name.Trim();
        period.StartTime = request.StartTime;
        period.EndTime = request.EndTime;
        period.Order = request.Order;
        period.IsTeachingPeriod = request.IsTeachingPeriod;
        period.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return Result<TimetablePeriodDto>.Success(ToDto(period));
    }

    public async Task<Result> DeletePeriodAsync(Guid schoolId, Guid periodId, CancellationToken cancellationToken = default)
    {
        var period = await _db.TimetablePeriods.FirstOrDefaultAsync(p => p.Id == periodId && p.SchoolId == schoolId, cancellationToken);
        if (period == null) return Result.Failure("Period not found.");

        // Any slot on the period blocks deletion, whichever class or term it belongs to, because
        // the check filters by period only.
        var inUse = await _db.TimetableSlots.AnyAsync(s => s.TimetablePeriodId == periodId, cancellationToken);
        if (inUse) return Result.Failure("This period has subjects scheduled in it - remove them first.");

        _db.TimetablePeriods.Remove(period);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Returns the first problem as a message, or null when the request is valid; Order and
    /// IsTeachingPeriod are not checked here.
    /// </summary>
    private static string? ValidatePeriod(SaveTimetablePeriodRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.Name)) return "Name is required.";
        // Equal start and end times are rejected as well as reversed ones, so every period has a
        // positive length.
        if (request.EndTime <= request.StartTime) return "End time must be after start time.";

        return null;
    }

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

    public async Task<Result> SetClassPeriodGroupAsync(Guid schoolId, Guid classRoomId, SetClassPeriodGroupRequest request, CancellationToken cancellationToken = default)
    {
        var classRoom = await _db.ClassRooms.FirstOrDefaultAsync(c => c.Id == classRoomId && c.SchoolId == schoolId, cancellationToken);
        if (classRoom == null) return Result.Failure("Class not found.");

        // The target group must belong to the same school as the class.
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

    public async Task<Result<Guid?>> GetClassPeriodGroupAsync(Guid schoolId, Guid classRoomId, CancellationToken cancellationToken = default)
    {
        // A class with no structure assigned yet succeeds with a null value, unlike a missing
        // class, which fails.
        var classRoom = await _db.ClassRooms.FirstOrDefaultAsync(c => c.Id == classRoomId && c.SchoolId == schoolId, cancellationToken);
        if (classRoom == null) return Result<Guid?>.Failure("Class not found.");

        return Result<Guid?>.Success(classRoom.TimetablePeriodGroupId);
    }

    public async Task<Result<List<ClassSubjectTeacherDto>>> GetClassSubjectTeachersAsync(Guid schoolId, Guid classRoomId, CancellationToken cancellationToken = default)
    {
        var classRoom = await _db.ClassRooms.FirstOrDefaultAsync(c => c.Id == classRoomId && c.SchoolId == schoolId, cancellationToken);
        if (classRoom == null) return Result<List<ClassSubjectTeacherDto>>.Failure("Class not found.");

        // Filtering on both class and school keeps the list inside the school even though the
        // class was already checked.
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

    public async Task<Result<ClassSubjectTeacherDto>> SetTeacherAsync(Guid schoolId, Guid classSubjectId, SetClassSubjectTeacherRequest request, CancellationToken cancellationToken = default)
    {
        // Subject is included because the response needs SubjectName after the save.
        var classSubject = await _db.ClassSubjects.Include(cs => cs.Subject).FirstOrDefaultAsync(cs => cs.Id == classSubjectId && cs.SchoolId == schoolId, cancellationToken);
        if (classSubject == null) return Result<ClassSubjectTeacherDto>.Failure("Class subject not found.");

        // Kept from the lookup so the response can show the teacher's name without loading the
        // navigation property.
        Staff? teacher = null;
        // A null TeacherId clears the teacher; a given id must match a staff member of this school
        // or nothing is changed.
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

    public async Task<Result<ClassSubjectTeacherDto>> SetWeeklyFrequencyAsync(Guid schoolId, Guid classSubjectId, SetClassSubjectWeeklyFrequencyRequest request, CancellationToken cancellationToken = default)
    {
        // WeeklyFrequency is accepted only in the inclusive range 1 to 20, so 0 or 21 fail before
        // any lookup; a subject cannot be set to zero lessons here.
        if (request.WeeklyFrequency < 1 || request.WeeklyFrequency > 20)
            return Result<ClassSubjectTeacherDto>.Failure("Weekly frequency must be between 1 and 20.");

        // Teacher is included here, unlike in SetTeacherAsync, because the teacher is not changed
        // and its name must come from the navigation property.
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

    public async Task<Result<List<TimetableSlotDto>>> GetGridAsync(Guid schoolId, Guid classRoomId, Guid termId, CancellationToken cancellationToken = default)
    {
        var classRoom = await _db.ClassRooms.FirstOrDefaultAsync(c => c.Id == classRoomId && c.SchoolId == schoolId, cancellationToken);
        if (classRoom == null) return Result<List<TimetableSlotDto>>.Failure("Class not found.");

        // The class is checked against the school first; the term id is passed on without being
        // checked here.
        return Result<List<TimetableSlotDto>>.Success(await LoadSlotDtosAsync(classRoomId, termId, false, cancellationToken));
    }
}
