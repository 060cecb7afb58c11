/*
 * Declares staff create, read, update and delete scoped to a school id. Single-item calls return a
 * Result, the listing is paged and can be searched by an optional field and text, and bulk delete
 * returns its own BulkDeleteResult instead of a Result.
 */
using RalleTo.Application.Common;
using RalleTo.Application.Students;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.StaffMembers;

public interface IStaffService
{
    Task<Result<StaffDto>> CreateAsync(Guid schoolId, CreateStaffRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Paging defaults to page 1 with 20 rows, and both search arguments are optional.
    /// </summary>
    Task<PagedResult<StaffListItemDto>> GetAllAsync(Guid schoolId, int page = 1, int pageSize = 20, StaffSearchField? searchField = null, string? search = null, CancellationToken cancellationToken = default);
    Task<Result<StaffDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
    Task<Result<StaffDto>> UpdateAsync(Guid schoolId, Guid id, UpdateStaffRequest request, CancellationToken cancellationToken = default);
    Task<Result> DeleteAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
    Task<BulkDeleteResult> BulkDeleteAsync(Guid schoolId, List<Guid> ids, CancellationToken cancellationToken = default);
}
