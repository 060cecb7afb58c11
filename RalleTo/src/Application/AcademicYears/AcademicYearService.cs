/*
 * Manages a school's academic years through an EF Core context. It can create, page through,
 * fetch, update and delete years, build a select list, and copy class/subject links from the
 * previous year into the current one. Every query filters by schoolId, so an id belonging to
 * another school is treated as not found. Names are trimmed and checked case-insensitively against
 * the school's other years before any write. When a year becomes current, UnsetCurrentAsync saves
 * the cleared flags first, and the caller then saves the new or edited year in a second
 * SaveChanges call. Expected failures such as not found, duplicate name or in use are returned as
 * Result failures.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.AcademicYears;

public class AcademicYearService : IAcademicYearService
{
    private readonly IApplicationDbContext _db;

    public AcademicYearService(IApplicationDbContext db)
    {
        _db = db;
    }

    public async Task<Result<AcademicYearDto>> CreateAsync(Guid schoolId, CreateAcademicYearRequest request, CancellationToken cancellationToken = default)
    {
        // The name is trimmed before both the duplicate check and storage, so " 2024/25 " and
        // "2024/25" count as the same name.
        var name = request.Name.Trim();

        // Lowering both sides makes the comparison case-insensitive, so "Year A" clashes with an
        // existing "year a".
        var exists = await _db.AcademicYears.AnyAsync(
            a => a.SchoolId == schoolId && a.Name.ToLower() == name.ToLower(),
            cancellationToken);

        if (exists)
        {
            return Result<AcademicYearDto>.Failure("An academic year with this name already exists.");
        }

        // The old current year is cleared in its own save before the insert, so if the insert then
        // fails, no year is left current.
        if (request.IsCurrent)
        {
            await UnsetCurrentAsync(schoolId, cancellationToken);
        }

        var academicYear = new AcademicYear
        {
            SchoolId = schoolId,
            Name = name,
            StartYear = request.StartYear,
            EndYear = request.EndYear,
            IsCurrent = request.IsCurrent
        };

        _db.AcademicYears.Add(academicYear);
        await _db.SaveChangesAsync(cancellationToken);

        return Result<AcademicYearDto>.Success(Map(academicYear));
    }

    public async Task<PagedResult<AcademicYearDto>> GetAllAsync(Guid schoolId, int page = 1, int pageSize = 4, CancellationToken cancellationToken = default)
    {
        // A page below 1 becomes 1. pageSize is forced into 1..100, so 500 becomes 100 and 0
        // becomes 1.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        var query = _db.AcademicYears.Where(a => a.SchoolId == schoolId);
        // The count is taken over the whole filtered set before paging, so TotalCount covers all
        // of the school's years, not just this page.
        var totalCount = await query.CountAsync(cancellationToken);

        // Descending on a bool puts the current year first, then the newest StartYear. Page 3 with
        // size 4 skips 8 rows and takes up to 4.
        var items = await query
            .OrderByDescending(a => a.IsCurrent)
            .ThenByDescending(a => a.StartYear)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync(cancellationToken);

        return new PagedResult<AcademicYearDto>
        {
            Items = items.Select(Map).ToList(),
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }

    public async Task<Result<AcademicYearDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        var academicYear = await _db.AcademicYears.AsNoTracking()
            .FirstOrDefaultAsync(a => a.Id == id && a.SchoolId == schoolId, cancellationToken);

        if (academicYear == null)
        {
            return Result<AcademicYearDto>.Failure("Academic year not found.");
        }

        return Result<AcademicYearDto>.Success(Map(academicYear));
    }

    public async Task<Result<AcademicYearDto>> UpdateAsync(Guid schoolId, Guid id, UpdateAcademicYearRequest request, CancellationToken cancellationToken = default)
    {
        var academicYear = await _db.AcademicYears.FirstOrDefaultAsync(a => a.Id == id && a.SchoolId == schoolId, cancellationToken);

        if (academicYear == null)
        {
            return Result<AcademicYearDto>.Failure("Academic year not found.");
        }

        var name = request.Name.Trim();

        // Excluding the year's own id lets a rename that only changes case, such as "year a" to
        // "Year A", pass the check.
        var duplicate = await _db.AcademicYears.AnyAsync(
            a => a.SchoolId == schoolId && a.Id != id && a.Name.ToLower() == name.ToLower(),
            cancellationToken);

        if (duplicate)
        {
            return Result<AcademicYearDto>.Failure("An academic year with this name already exists.");
        }

        // Clearing happens only when the year is becoming current. If it is already current
        // nothing changes, and if IsCurrent is false the flag is simply dropped, leaving the
        // school with no current year.
        if (request.IsCurrent && !academicYear.IsCurrent)
        {
            await UnsetCurrentAsync(schoolId, cancellationToken);
        }

        academicYear.Name = name;
        academicYear.StartYear = request.StartYear;
        academicYear.EndYear = request.EndYear;
        academicYear.IsCurrent = request.IsCurrent;
        academicYear.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);

        return Result<AcademicYearDto>.Success(Map(academicYear));
    }

    public async Task<Result> DeleteAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        var academicYear = await _db.AcademicYears.FirstOrDefaultAsync(a => a.Id == id && a.SchoolId == schoolId, cancellationToken);

        if (academicYear == null)
        {
            return Result.Failure("Academic year not found.");
        }

        // Deletion is refused if any class/subject link or enrollment refers to this year. The ||
        // short-circuits, so enrollments are queried only when no link exists.
        var hasClasses = await _db.ClassSubjects.AnyAsync(cs => cs.AcademicYearId == id, cancellationToken)
            || await _db.Enrollments.AnyAsync(e => e.AcademicYearId == id, cancellationToken);

        if (hasClasses)
        {
            return Result.Failure("Cannot delete an academic year that has classes or enrollments tied to it.");
        }

        _db.AcademicYears.Remove(academicYear);
        await _db.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }

    /// <summary>
    /// Clears the flag and saves it before the caller sets the new current year: in one
    /// SaveChanges call EF may write the new current year first, which the one-current-year
    /// unique index refuses.
    /// </summary>
    private async Task UnsetCurrentAsync(Guid schoolId, CancellationToken cancellationToken)
    {
        // Every current year of the school is loaded, so if more than one is flagged, all of them
        // are cleared.
        var currentYears = await _db.AcademicYears
            .Where(a => a.SchoolId == schoolId && a.IsCurrent)
            .ToListAsync(cancellationToken);

        foreach (var year in currentYears)
        {
            year.IsCurrent = false;
        }
        // This saves even when no year was current, in which case there is nothing to write.
        await _db.SaveChangesAsync(cancellationToken);
    }

    public async Task<List<AcademicYearSelectDto>> GetSelectAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        return await _db.AcademicYears
            .Where(a => a.SchoolId == schoolId)
            .OrderByDescending(a => a.IsCurrent)
            .ThenByDescending(a => a.StartYear)
            .Select(a => new AcademicYearSelectDto
            {
                Id = a.Id,
                Name = a.Name,
                IsCurrent = a.IsCurrent
            })
            .ToListAsync(cancellationToken);
    }

    public async Task<Result<BackfillClassSubjectsResultDto>> BackfillClassSubjectsAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        var targetYear = await _db.AcademicYears.FirstOrDefaultAsync(a => a.Id == id && a.SchoolId == schoolId, cancellationToken);
        if (targetYear is null)
        {
            return Result<BackfillClassSubjectsResultDto>.Failure("Academic year not found.");
        }

        // A year that is not current is rejected before any links are read.
        if (!targetYear.IsCurrent)
        {
            return Result<BackfillClassSubjectsResultDto>.Failure("Only the current academic year can be backfilled: it's not meaningful to add class/subject links to a closed year.");
        }

        // Most recent *earlier* year (based on StartYear) in the same school.
        var previousYear = await _db.AcademicYears
            .Where(a => a.SchoolId == schoolId && a.StartYear < targetYear.StartYear)
            .OrderByDescending(a => a.StartYear)
            .FirstOrDefaultAsync(cancellationToken);

        if (previousYear is null)
        {
            return Result<BackfillClassSubjectsResultDto>.Failure("No earlier academic year found to copy class/subject links from.");
        }

        // These are the previous year's links. They are copied as new rows under the target year,
        // and the originals stay untouched.
        var previousLinks = await _db.ClassSubjects
            .Where(cs => cs.SchoolId == schoolId && cs.AcademicYearId == previousYear.Id)
            .ToListAsync(cancellationToken);

        // The pairs already in the target year are projected to (ClassRoomId, SubjectId) tuples in
        // a HashSet, so each membership check below is a constant-time lookup.
        var existingKeys = (await _db.ClassSubjects
            .Where(cs => cs.SchoolId == schoolId && cs.AcademicYearId == id)
            .Select(cs => new { cs.ClassRoomId, cs.SubjectId })
            .ToListAsync(cancellationToken))
            .Select(p => (p.ClassRoomId, p.SubjectId))
            .ToHashSet();

        var copied = 0;

        // DistinctBy keeps one link per pair, so duplicates in the previous year yield one copy.
        // Example: previous (A,Math),(A,Math),(B,Art) with target already holding (B,Art) gives
        // copied = 1.
        foreach (var link in previousLinks.DistinctBy(cs => (cs.ClassRoomId, cs.SubjectId)))
        {
            if (existingKeys.Contains((link.ClassRoomId, link.SubjectId)))
            {
                continue;
            }

            _db.ClassSubjects.Add(new ClassSubject
            {
                SchoolId = schoolId,
                ClassRoomId = link.ClassRoomId,
                SubjectId = link.SubjectId,
                AcademicYearId = id
            });
            copied++;
        }

        // When nothing was added, the save is skipped, and the method still returns success with a
        // count of 0.
        if (copied > 0)
        {
            await _db.SaveChangesAsync(cancellationToken);
        }

        return Result<BackfillClassSubjectsResultDto>.Success(new BackfillClassSubjectsResultDto
        {
            ClassSubjectsCopied = copied,
            CopiedFromAcademicYearName = previousYear.Name
        });
    }

    /// <summary>
    /// Map copies the entity's fields into the DTO shape used by the methods that return one year.
    /// </summary>
    private static AcademicYearDto Map(AcademicYear a) => new()
    {
        Id = a.Id,
        Name = a.Name,
        StartYear = a.StartYear,
        EndYear = a.EndYear,
        IsCurrent = a.IsCurrent,
        CreatedAt = a.CreatedAt
    };
}
