/*
 * Manages subjects scoped to one school through IApplicationDbContext: creating, paged listing,
 * fetching, updating, soft-deactivating and a short list for selection. Every query filters by
 * schoolId, so an id belonging to another school reads as not found. Names are trimmed and must be
 * unique per school ignoring case. Failures come back as Result failures with a message, and
 * entities become SubjectDto through the private Map helper.
 */
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace RalleTo.Application.Subjects;

public class SubjectService : ISubjectService
{
    private readonly IApplicationDbContext _db;

    public SubjectService(IApplicationDbContext db)
    {
        _db = db;
    }

    public async Task<Result<SubjectDto>> CreateAsync(
        Guid schoolId,
        CreateSubjectRequest request,
        CancellationToken cancellationToken = default)
    {
        // The school is checked first so a subject is never added under an unknown school id.
        bool schoolExists = await _db.Schools.AnyAsync(s => s.Id == schoolId, cancellationToken);
        if (!schoolExists)
        {
            return Result<SubjectDto>.Failure("School not found.");
        }

        string subjectName = request.SubjectName.Trim();
        string? subjectCode = string.IsNullOrWhiteSpace(request.SubjectCode)
            ? null
            : request.SubjectCode.Trim();

        // Lower-casing both sides makes the duplicate test ignore case: with "Maths" stored, a
        // request for " maths " trims to "maths" and is rejected.
        bool nameExists = await _db.Subjects.AnyAsync(
            s => s.SchoolId == schoolId && s.SubjectName.ToLower() == subjectName.ToLower(),
            cancellationToken);

        if (nameExists)
        {
            return Result<SubjectDto>.Failure("A subject with this name already exists.");
        }

        var subject = new Subject
        {
            SchoolId = schoolId,
            SubjectName = subjectName,
            SubjectCode = subjectCode,
            IsCore = request.IsCore
        };

        _db.Subjects.Add(subject);
        await _db.SaveChangesAsync(cancellationToken);

        return Result<SubjectDto>.Success(Map(subject));
    }

    public async Task<PagedResult<SubjectDto>> GetAllAsync(
        Guid schoolId,
        int page = 1,
        int pageSize = 20,
        string? search = null,
        bool activeOnly = false,
        CancellationToken cancellationToken = default)
    {
        // Out-of-range paging is corrected, not rejected: page 0 becomes 1 and pageSize 500
        // becomes 100, and page 3 with size 20 skips 40 rows.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        var query = _db.Subjects.Where(s => s.SchoolId == schoolId);

        if (activeOnly)
        {
            query = query.Where(s => s.IsActive);
        }

        if (!string.IsNullOrWhiteSpace(search))
        {
            // The pattern from SearchPattern.Contains goes to ILike, PostgreSQL's case-insensitive
            // LIKE, with backslash declared as the escape character.
            var pattern = SearchPattern.Contains(search);
            query = query.Where(s =>
                EF.Functions.ILike(s.SubjectName, pattern, "\\"));
        }

        // Counting happens on the filtered query before Skip and Take, so the total covers every
        // match, not just this page.
        int totalCount = await query.CountAsync(cancellationToken);
        // Active subjects sort ahead of inactive ones, then by most recent change, falling back to
        // CreatedAt when a subject was never updated.
        var subjects = await query
            .OrderBy(s => s.IsActive ? 0 : 1)
            .ThenByDescending(s => s.UpdatedAt ?? s.CreatedAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync(cancellationToken);

        return new PagedResult<SubjectDto>
        {
            Items = subjects.Select(Map).ToList(),
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }

    public async Task<Result<SubjectDto>> GetByIdAsync(
        Guid schoolId,
        Guid id,
        CancellationToken cancellationToken = default)
    {
        // AsNoTracking suits this read-only lookup; Update and Deactivate load tracked entities so
        // SaveChangesAsync writes their edits.
        var subject = await _db.Subjects.AsNoTracking().FirstOrDefaultAsync(
            s => s.Id == id && s.SchoolId == schoolId,
            cancellationToken);

        if (subject is null)
        {
            return Result<SubjectDto>.Failure("Subject not found.");
        }

        return Result<SubjectDto>.Success(Map(subject));
    }

    public async Task<Result<SubjectDto>> UpdateAsync(
        Guid schoolId,
        Guid id,
        UpdateSubjectRequest request,
        CancellationToken cancellationToken = default)
    {
        var subject = await _db.Subjects.FirstOrDefaultAsync(
            s => s.Id == id && s.SchoolId == schoolId,
            cancellationToken);

        if (subject is null)
        {
            return Result<SubjectDto>.Failure("Subject not found.");
        }

        string subjectName = request.SubjectName.Trim();
        // The duplicate query runs only when the name changes beyond letter case, so renaming
        // "maths" to "Maths" skips it; the query also excludes this subject's own id.
        if (!subject.SubjectName.Equals(subjectName, StringComparison.OrdinalIgnoreCase))
        {
            bool nameExists = await _db.Subjects.AnyAsync(
                s => s.SchoolId == schoolId
                    && s.Id != id
                    && s.SubjectName.ToLower() == subjectName.ToLower(),
                cancellationToken);

            if (nameExists)
            {
                return Result<SubjectDto>.Failure("A subject with this name already exists.");
            }
        }

        subject.SubjectName = subjectName;
        // Update always overwrites the code, so sending a blank code clears an existing one.
        subject.SubjectCode = string.IsNullOrWhiteSpace(request.SubjectCode)
            ? null
            : request.SubjectCode.Trim();
        subject.IsCore = request.IsCore;
        // IsActive is taken from the request, so Update can also reactivate a subject that
        // Deactivate turned off.
        subject.IsActive = request.IsActive;
        subject.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);

        return Result<SubjectDto>.Success(Map(subject));
    }

    public async Task<List<SubjectSelectDto>> GetSelectAsync(
        Guid schoolId,
        Guid? academicYearId = null,
        Guid? classRoomId = null,
        CancellationToken cancellationToken = default)
    {
        var query = _db.Subjects
            .Where(s => s.SchoolId == schoolId && s.IsActive);

        // The class filter applies only when both ids are given; passing just one returns every
        // active subject of the school.
        if (academicYearId.HasValue && classRoomId.HasValue)
        {
            query = query.Where(s => _db.ClassSubjects.Any(cs =>
                cs.SchoolId == schoolId &&
                cs.AcademicYearId == academicYearId.Value &&
                cs.ClassRoomId == classRoomId.Value &&
                cs.SubjectId == s.Id));
        }

        // Core subjects come first, then alphabetical by name, projecting only the three fields a
        // selection needs.
        return await query
            .OrderByDescending(s => s.IsCore)
            .ThenBy(s => s.SubjectName)
            .Select(s => new SubjectSelectDto
            {
                Id = s.Id,
                SubjectName = s.SubjectName,
                IsCore = s.IsCore
            })
            .ToListAsync(cancellationToken);
    }

    public async Task<Result<SubjectDto>> DeactivateAsync(
        Guid schoolId,
        Guid id,
        CancellationToken cancellationToken = default)
    {
        var subject = await _db.Subjects.FirstOrDefaultAsync(
            s => s.Id == id && s.SchoolId == schoolId,
            cancellationToken);

        if (subject is null)
        {
            return Result<SubjectDto>.Failure("Subject not found.");
        }

        // The row is kept and only IsActive flips; an already inactive subject still succeeds and
        // gets a fresh UpdatedAt.
        subject.IsActive = false;
        subject.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);

        return Result<SubjectDto>.Success(Map(subject));
    }

    private static SubjectDto Map(Subject s)
    {
        return new SubjectDto
        {
            Id = s.Id,
            SubjectName = s.SubjectName,
            SubjectCode = s.SubjectCode,
            IsCore = s.IsCore,
            IsActive = s.IsActive,
            CreatedAt = s.CreatedAt,
            UpdatedAt = s.UpdatedAt
        };
    }
}
