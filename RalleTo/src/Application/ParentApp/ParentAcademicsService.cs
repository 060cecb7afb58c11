/*
 * Read-only academic lookups for a parent viewing one linked child. Each method first calls
 * ParentAccessGuard.AuthorizeAsync, which returns the child's school id or null. A null result
 * becomes the same "Student not found." failure, so an unlinked child and an inactive or
 * portal-disabled school look identical to a missing student. Terms are only served for years the
 * child has an enrollment in. Assessment loading is handed to AssessmentTermQuery together with
 * the resolved school id.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.ParentApp;

public class ParentAcademicsService : IParentAcademicsService
{
    private readonly IApplicationDbContext _db;

    public ParentAcademicsService(IApplicationDbContext db)
    {
        _db = db;
    }

    public async Task<Result<List<ParentAcademicYearDto>>> GetAcademicYearsAsync(
        Guid parentId, Guid studentId, CancellationToken cancellationToken = default)
    {
        var schoolId = await ParentAccessGuard.AuthorizeAsync(_db, parentId, studentId, cancellationToken);
        if (schoolId is null)
            return Result<List<ParentAcademicYearDto>>.Failure("Student not found.");

        // The years this student actually has enrollment for, newest first.
        var years = await _db.Enrollments
            .Where(e => e.StudentId == studentId)
            .Select(e => e.AcademicYearId)
            .Distinct()
            .Join(_db.AcademicYears,
                id => id,
                y => y.Id,
                (id, y) => new ParentAcademicYearDto
                {
                    Id = y.Id,
                    Name = y.Name,
                    StartYear = y.StartYear,
                    EndYear = y.EndYear,
                    IsCurrent = y.IsCurrent
                })
            .OrderByDescending(y => y.StartYear)
            .ToListAsync(cancellationToken);

        // A child with no enrollments gets a successful empty list, not a failure.
        return Result<List<ParentAcademicYearDto>>.Success(years);
    }

    public async Task<Result<List<ParentTermDto>>> GetTermsAsync(
        Guid parentId, Guid studentId, Guid academicYearId,
        CancellationToken cancellationToken = default)
    {
        var schoolId = await ParentAccessGuard.AuthorizeAsync(_db, parentId, studentId, cancellationToken);
        if (schoolId is null)
            return Result<List<ParentTermDto>>.Failure("Student not found.");

        // Without this check a parent could list the terms of any year id, including years the
        // child was never enrolled in.
        if (!await _db.Enrollments.AnyAsync(
                e => e.StudentId == studentId && e.AcademicYearId == academicYearId,
                cancellationToken))
            return Result<List<ParentTermDto>>.Failure("Academic year not found.");

        // A year with no terms returns success with an empty list.
        var terms = await _db.Terms
            .Where(t => t.AcademicYearId == academicYearId)
            .OrderBy(t => t.Order)
            .Select(t => new ParentTermDto { Id = t.Id, Name = t.Name, Order = t.Order })
            .ToListAsync(cancellationToken);

        return Result<List<ParentTermDto>>.Success(terms);
    }

    public async Task<Result<ParentAssessmentsResultDto>> GetAssessmentsAsync(
        Guid parentId, Guid studentId, Guid termId,
        CancellationToken cancellationToken = default)
    {
        var schoolId = await ParentAccessGuard.AuthorizeAsync(_db, parentId, studentId, cancellationToken);
        if (schoolId is null)
            return Result<ParentAssessmentsResultDto>.Failure("Student not found.");

        // schoolId.Value cannot throw here because the null case already returned. The query's
        // Result is returned unchanged.
        return await AssessmentTermQuery.GetAsync(_db, schoolId.Value, studentId, termId, cancellationToken);
    }
}
