/*
 * Contract for a school's inventory categories: create, paged search, update, delete, a select
 * list, and the known sizes for one category.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Inventory;

public interface IInventoryCategoryService
{
    Task<Result<InventoryCategoryDto>> CreateAsync(Guid schoolId, CreateInventoryCategoryRequest request, CancellationToken cancellationToken = default);
    Task<PagedResult<InventoryCategoryDto>> GetAllAsync(Guid schoolId, int page = 1, int pageSize = 20, string? search = null, CancellationToken cancellationToken = default);
    Task<Result<InventoryCategoryDto>> UpdateAsync(Guid schoolId, Guid id, UpdateInventoryCategoryRequest request, CancellationToken cancellationToken = default);
    Task<Result> DeleteAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
    Task<List<InventoryCategorySelectDto>> GetSelectAsync(Guid schoolId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the known sizes of one category in the school as plain strings.
    /// </summary>
    Task<List<string>> GetKnownSizesAsync(Guid schoolId, Guid categoryId, CancellationToken cancellationToken = default);
}
