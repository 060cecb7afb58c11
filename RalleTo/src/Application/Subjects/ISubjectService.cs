/*
 * Declares per-school subject management: create, paged search, lookup by id, update and
 * deactivate. A separate select listing can be narrowed by an optional academic year id and an
 * optional classroom id.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Subjects;

public interface ISubjectService
{
    Task<Result<SubjectDto>> CreateAsync(Guid schoolId, CreateSubjectRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Paging defaults to page 1 with 20 rows, search is optional, and activeOnly defaults to
    /// false.
    /// </summary>
    Task<PagedResult<SubjectDto>> GetAllAsync(Guid schoolId, int page = 1, int pageSize = 20, string? search = null, bool activeOnly = false, CancellationToken cancellationToken = default);
    Task<Result<SubjectDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
    Task<Result<SubjectDto>> UpdateAsync(Guid schoolId, Guid id, UpdateSubjectRequest request, CancellationToken cancellationToken = default);
    Task<List<SubjectSelectDto>> GetSelectAsync(Guid schoolId, Guid? academicYearId = null, Guid? classRoomId = null, CancellationToken cancellationToken = default);
    Task<Result<SubjectDto>> DeactivateAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
}
