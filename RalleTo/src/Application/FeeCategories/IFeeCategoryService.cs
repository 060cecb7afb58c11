/*
 * Contract for a school's fee categories, with create, paged search, lookup by id, update, delete
 * and a select list.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.FeeCategories;

public interface IFeeCategoryService
{
    Task<Result<FeeCategoryDto>> CreateAsync(Guid schoolId, CreateFeeCategoryRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// search is optional, and paging defaults to the first page of 20 rows.
    /// </summary>
    Task<PagedResult<FeeCategoryDto>> GetAllAsync(Guid schoolId, int page = 1, int pageSize = 20, string? search = null, CancellationToken cancellationToken = default);
    Task<Result<FeeCategoryDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
    Task<Result<FeeCategoryDto>> UpdateAsync(Guid schoolId, Guid id, UpdateFeeCategoryRequest request, CancellationToken cancellationToken = default);
    Task<Result> DeleteAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns an unpaged list without a Result wrapper.
    /// </summary>
    Task<List<FeeCategorySelectDto>> GetSelectAsync(Guid schoolId, CancellationToken cancellationToken = default);
}
