/*
 * Every member is scoped by the school id, and lookups by id take both the school and the year.
 * Single-item reads and writes return a Result that can carry a failure, while the paged list and
 * the select list return their data directly.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.AcademicYears;

/// <summary>Academic years of a school: CRUD, the select list and the class-subject backfill.</summary>
public interface IAcademicYearService
{
    Task<Result<AcademicYearDto>> CreateAsync(Guid schoolId, CreateAcademicYearRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Paging starts at page 1, and the default page size is 4 rows.
    /// </summary>
    Task<PagedResult<AcademicYearDto>> GetAllAsync(Guid schoolId, int page = 1, int pageSize = 4, CancellationToken cancellationToken = default);
    Task<Result<AcademicYearDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
    Task<Result<AcademicYearDto>> UpdateAsync(Guid schoolId, Guid id, UpdateAcademicYearRequest request, CancellationToken cancellationToken = default);
    Task<Result> DeleteAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a plain list rather than a Result, so callers get data with no error path.
    /// </summary>
    Task<List<AcademicYearSelectDto>> GetSelectAsync(Guid schoolId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Acts on one existing academic year, named by id within the school, and reports its outcome
    /// in a dedicated result DTO.
    /// </summary>
    Task<Result<BackfillClassSubjectsResultDto>> BackfillClassSubjectsAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
}
