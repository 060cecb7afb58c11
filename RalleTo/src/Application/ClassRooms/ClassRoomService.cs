/*
 * Manages a school's class rooms: paged and dropdown listings, single lookups, creation and
 * updates, with every query scoped to the given school id. Subject links are stored per academic
 * year, and each method looks up the school's current academic year to decide which links to read
 * or write. Create and update first run all their checks (duplicate name or code, an active year,
 * valid subjects) and return a failure before changing anything. Only after every check passes do
 * they stage changes and save once. Each then re-reads subjects to build the returned DTO.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.ClassRooms;

/// <summary>
/// Handles all class management operations.
/// </summary>
public class ClassRoomService : IClassRoomService
{
    /// <summary>
    /// Shared by all methods; every read and write goes through this context, and writes are
    /// persisted only by SaveChangesAsync.
    /// </summary>
    private readonly IApplicationDbContext _db;

    public ClassRoomService(IApplicationDbContext db)
    {
        _db = db;
    }

    /// <summary>
    /// Returns one page of the school's classes sorted by name, plus the total class count so
    /// callers can work out how many pages there are.
    /// </summary>
    public async Task<PagedResult<ClassRoomDto>> GetAllAsync(
        Guid schoolId, int page = 1, int pageSize = 20, CancellationToken cancellationToken = default)
    {
        // Normalises paging input: page 0 or below becomes 1, and pageSize is held to 1..100, so
        // 500 becomes 100. For example, page 3 with size 20 skips 40 rows.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        // If no year is flagged current this yields null rather than throwing, and then every
        // listed class reports a subject count of zero.
        var currentAcademicYearId = await _db.AcademicYears
            .Where(a => a.SchoolId == schoolId && a.IsCurrent)
            .Select(a => (Guid?)a.Id)
            .FirstOrDefaultAsync(cancellationToken);

        // The count uses the unpaged, unsorted filter, so it counts all the school's classes, not
        // just this page.
        var query = _db.ClassRooms.Where(c => c.SchoolId == schoolId);
        var totalCount = await query.CountAsync(cancellationToken);

        // Subject counts come from a per-row subquery on current-year class-subject links, so the
        // page is built in one database query without loading the links.
        var classRooms = await query
            .OrderBy(c => c.ClassName)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(c => new ClassRoomDto
            {
                Id = c.Id,
                ClassName = c.ClassName,
                ClassCode = c.ClassCode,
                IsActive = c.IsActive,
                SubjectCount = currentAcademicYearId.HasValue
                    ? _db.ClassSubjects.Count(cs => cs.ClassRoomId == c.Id && cs.AcademicYearId == currentAcademicYearId.Value)
                    : 0,
                CreatedAt = c.CreatedAt
            })
            .ToListAsync(cancellationToken);

        return new PagedResult<ClassRoomDto>
        {
            Items = classRooms,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }

    /// <summary>
    /// Loads one class with its current-year subjects; a class belonging to another school is
    /// reported as not found, just like a missing id.
    /// </summary>
    public async Task<Result<ClassRoomDto>> GetByIdAsync(
        Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        // Read-only lookup, so change tracking is switched off.
        var classRoom = await _db.ClassRooms.AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == id && c.SchoolId == schoolId, cancellationToken);

        if (classRoom is null)
            return Result<ClassRoomDto>.Failure("Class not found.");

        var currentAcademicYearId = await _db.AcademicYears
            .Where(a => a.SchoolId == schoolId && a.IsCurrent)
            .Select(a => (Guid?)a.Id)
            .FirstOrDefaultAsync(cancellationToken);

        // Without a current academic year the subject list is empty, and SubjectCount below is
        // then zero.
        var subjects = currentAcademicYearId.HasValue
            ? await _db.ClassSubjects
                .Where(cs => cs.ClassRoomId == id && cs.AcademicYearId == currentAcademicYearId.Value)
                .Select(cs => new ClassRoomSubjectDto
                {
                    Id = cs.SubjectId,
                    SubjectName = cs.Subject.SubjectName
                })
                .ToListAsync(cancellationToken)
            : new List<ClassRoomSubjectDto>();

        var dto = new ClassRoomDto
        {
            Id = classRoom.Id,
            ClassName = classRoom.ClassName,
            ClassCode = classRoom.ClassCode,
            IsActive = classRoom.IsActive,
            SubjectCount = subjects.Count,
            Subjects = subjects,
            CreatedAt = classRoom.CreatedAt,
            UpdatedAt = classRoom.UpdatedAt
        };

        return Result<ClassRoomDto>.Success(dto);
    }

    /// <summary>
    /// Creates a class and, optionally, links it to subjects for the current academic year,
    /// returning the saved class as a DTO.
    /// </summary>
    public async Task<Result<ClassRoomDto>> CreateAsync(
        Guid schoolId, CreateClassRoomRequest request, CancellationToken cancellationToken = default)
    {
        // Names are trimmed before the duplicate check and before storing, so " 5A " and "5A"
        // collide.
        var className = request.ClassName.Trim();
        // A blank or whitespace-only code is stored as null, and the code uniqueness check is then
        // skipped.
        var classCode = string.IsNullOrWhiteSpace(request.ClassCode)
            ? null : request.ClassCode.Trim();

        // Case-insensitive match within the school: "grade 5a" is rejected when "Grade 5A" exists.
        var nameExists = await _db.ClassRooms
            .AnyAsync(c => c.SchoolId == schoolId &&
                           c.ClassName.ToLower() == className.ToLower(),
                cancellationToken);

        if (nameExists)
            return Result<ClassRoomDto>.Failure("A class with this name already exists.");

        if (classCode is not null)
        {
            var codeExists = await _db.ClassRooms
                .AnyAsync(c => c.SchoolId == schoolId &&
                               c.ClassCode != null &&
                               c.ClassCode.ToLower() == classCode.ToLower(),
                    cancellationToken);

            if (codeExists)
                return Result<ClassRoomDto>.Failure("A class with this code already exists.");
        }

        // Duplicates are removed first so the count comparison below is exact: [A, A, B] becomes
        // [A, B], and the database must then find 2 valid subjects.
        var subjectIds = request.SubjectIds.Distinct().ToList();
        Guid? currentAcademicYearId = null;

        // The academic year is needed only when subjects are given; a class with no subjects can
        // be created even if no year is current.
        if (subjectIds.Count > 0)
        {
            currentAcademicYearId = await _db.AcademicYears
                .Where(a => a.SchoolId == schoolId && a.IsCurrent)
                .Select(a => (Guid?)a.Id)
                .FirstOrDefaultAsync(cancellationToken);

            if (!currentAcademicYearId.HasValue)
                return Result<ClassRoomDto>.Failure("No active academic year found. Cannot assign subjects.");

            // Counts requested ids that are active subjects of this school. An unknown id, another
            // school's subject or an inactive one makes the count fall short.
            var validSubjectCount = await _db.Subjects
                .CountAsync(s => subjectIds.Contains(s.Id)
                              && s.SchoolId == schoolId
                              && s.IsActive, cancellationToken);

            if (validSubjectCount != subjectIds.Count)
                return Result<ClassRoomDto>.Failure("One or more subjects are invalid.");
        }

        // Built only after all checks pass, so a failed request adds nothing to the context.
        var classRoom = new ClassRoom
        {
            SchoolId = schoolId,
            ClassName = className,
            ClassCode = classCode
        };

        _db.ClassRooms.Add(classRoom);

        // The null-forgiving access is reached only when subjectIds is non-empty, which is the
        // case where the year was checked above.
        foreach (var subjectId in subjectIds)
        {
            _db.ClassSubjects.Add(new ClassSubject
            {
                SchoolId = schoolId,
                ClassRoomId = classRoom.Id,
                SubjectId = subjectId,
                AcademicYearId = currentAcademicYearId!.Value
            });
        }

        // The class and its subject links are written in a single save.
        await _db.SaveChangesAsync(cancellationToken);

        // Subject names are read back by id for the response; with no subjects requested this
        // returns an empty list.
        var subjects = await _db.Subjects
            .Where(s => subjectIds.Contains(s.Id))
            .Select(s => new ClassRoomSubjectDto { Id = s.Id, SubjectName = s.SubjectName })
            .ToListAsync(cancellationToken);

        return Result<ClassRoomDto>.Success(new ClassRoomDto
        {
            Id = classRoom.Id,
            ClassName = classRoom.ClassName,
            ClassCode = classRoom.ClassCode,
            IsActive = classRoom.IsActive,
            SubjectCount = subjects.Count,
            Subjects = subjects,
            CreatedAt = classRoom.CreatedAt,
            UpdatedAt = classRoom.UpdatedAt
        });
    }

    /// <summary>
    /// Updates the name and code and makes the class's current-year subjects equal to the requested
    /// list, returning the class as stored after the save.
    /// </summary>
    public async Task<Result<ClassRoomDto>> UpdateAsync(
        Guid schoolId, Guid id, UpdateClassRoomRequest request, CancellationToken cancellationToken = default)
    {
        // Loaded with tracking so the property assignments below are persisted by
        // SaveChangesAsync.
        var classRoom = await _db.ClassRooms
            .FirstOrDefaultAsync(c => c.Id == id && c.SchoolId == schoolId, cancellationToken);

        if (classRoom is null)
            return Result<ClassRoomDto>.Failure("Class not found.");

        var currentAcademicYearId = await _db.AcademicYears
            .Where(a => a.SchoolId == schoolId && a.IsCurrent)
            .Select(a => (Guid?)a.Id)
            .FirstOrDefaultAsync(cancellationToken);

        var className = request.ClassName.Trim();
        var classCode = string.IsNullOrWhiteSpace(request.ClassCode)
            ? null : request.ClassCode.Trim();

        // The duplicate check runs only when the name really changes; case-only edits such as "5a"
        // to "5A" skip it, and c.Id != id keeps the class from matching itself.
        if (!classRoom.ClassName.Equals(className, StringComparison.OrdinalIgnoreCase))
        {
            var nameExists = await _db.ClassRooms
                .AnyAsync(c => c.SchoolId == schoolId &&
                               c.Id != id &&
                               c.ClassName.ToLower() == className.ToLower(),
                    cancellationToken);

            if (nameExists)
                return Result<ClassRoomDto>.Failure("A class with this name already exists.");
        }

        // The code check is skipped when the code is cleared or unchanged apart from case;
        // clearing it stores null.
        if (classCode is not null &&
            !string.Equals(classRoom.ClassCode, classCode, StringComparison.OrdinalIgnoreCase))
        {
            var codeExists = await _db.ClassRooms
                .AnyAsync(c => c.SchoolId == schoolId &&
                               c.Id != id &&
                               c.ClassCode != null &&
                               c.ClassCode.ToLower() == classCode.ToLower(),
                    cancellationToken);

            if (codeExists)
                return Result<ClassRoomDto>.Failure("A class with this code already exists.");
        }

        var subjectIds = request.SubjectIds.Distinct().ToList();

        if (subjectIds.Count > 0)
        {
            // Non-empty subject lists need a current year to attach to; an empty list is allowed
            // and, with a current year present, removes all of the current-year links.
            if (!currentAcademicYearId.HasValue)
                return Result<ClassRoomDto>.Failure("No active academic year found. Cannot assign subjects.");

            var validSubjectCount = await _db.Subjects
                .CountAsync(s => subjectIds.Contains(s.Id)
                              && s.SchoolId == schoolId
                              && s.IsActive, cancellationToken);

            if (validSubjectCount != subjectIds.Count)
                return Result<ClassRoomDto>.Failure("One or more subjects are invalid.");
        }

        // Only reached after every check has passed, so a failed update leaves the tracked entity
        // unchanged.
        classRoom.ClassName = className;
        classRoom.ClassCode = classCode;
        classRoom.UpdatedAt = DateTimeOffset.UtcNow;

        // When no year is current, subject links are left as they are; other years' links are
        // never touched.
        if (currentAcademicYearId.HasValue)
        {
            var existingSubjects = await _db.ClassSubjects
                .Where(cs => cs.ClassRoomId == id && cs.AcademicYearId == currentAcademicYearId.Value)
                .ToListAsync(cancellationToken);

            // Links are synced by difference rather than rebuilt: existing {A, B} and requested
            // {B, C} remove A, add C and keep B.
            var existingSubjectIds = existingSubjects.Select(cs => cs.SubjectId).ToHashSet();
            var keptSubjectIds = subjectIds.ToHashSet();
            var subjectsToRemove = existingSubjects
                .Where(cs => !keptSubjectIds.Contains(cs.SubjectId))
                .ToList();

            _db.ClassSubjects.RemoveRange(subjectsToRemove);

            // Only ids not already linked are added, so the same subject cannot be linked twice in
            // this year.
            foreach (var sid in subjectIds.Where(sid => !existingSubjectIds.Contains(sid)))
            {
                _db.ClassSubjects.Add(new ClassSubject
                {
                    SchoolId = schoolId,
                    ClassRoomId = id,
                    SubjectId = sid,
                    AcademicYearId = currentAcademicYearId.Value
                });
            }
        }

        // Field changes, removals and additions are all saved together.
        await _db.SaveChangesAsync(cancellationToken);

        // Re-read from the database so the response shows the links as stored after the sync.
        var updatedSubjects = currentAcademicYearId.HasValue
            ? await _db.ClassSubjects
                .Where(cs => cs.ClassRoomId == id && cs.AcademicYearId == currentAcademicYearId.Value)
                .Select(cs => new ClassRoomSubjectDto
                {
                    Id = cs.SubjectId,
                    SubjectName = cs.Subject.SubjectName
                })
                .ToListAsync(cancellationToken)
            : new List<ClassRoomSubjectDto>();

        return Result<ClassRoomDto>.Success(new ClassRoomDto
        {
            Id = classRoom.Id,
            ClassName = classRoom.ClassName,
            ClassCode = classRoom.ClassCode,
            IsActive = classRoom.IsActive,
            SubjectCount = updatedSubjects.Count,
            Subjects = updatedSubjects,
            CreatedAt = classRoom.CreatedAt,
            UpdatedAt = classRoom.UpdatedAt
        });
    }

    /// <summary>
    /// Lists the school's active classes by name for selection lists; inactive classes are left
    /// out, so IsActive is always true here.
    /// </summary>
    public async Task<List<ClassRoomSelectDto>> GetSelectAsync(
        Guid schoolId, CancellationToken cancellationToken = default)
    {
        return await _db.ClassRooms
            .Where(c => c.SchoolId == schoolId && c.IsActive)
            .OrderBy(c => c.ClassName)
            .Select(c => new ClassRoomSelectDto
            {
                Id = c.Id,
                ClassName = c.ClassName,
                IsActive = c.IsActive
            })
            .ToListAsync(cancellationToken);
    }
}
