/*
 * Declares the parent-app reads for a child's academics, each scoped by parent and student ids,
 * narrowing from academic year to term to assessments.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.ParentApp;

public interface IParentAcademicsService
{
    Task<Result<List<ParentAcademicYearDto>>> GetAcademicYearsAsync(Guid parentId, Guid studentId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The year id comes from the list that GetAcademicYearsAsync returns.
    /// </summary>
    Task<Result<List<ParentTermDto>>> GetTermsAsync(Guid parentId, Guid studentId, Guid academicYearId,
        CancellationToken cancellationToken = default);

    Task<Result<ParentAssessmentsResultDto>> GetAssessmentsAsync(Guid parentId, Guid studentId, Guid termId,
        CancellationToken cancellationToken = default);
}
