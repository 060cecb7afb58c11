/*
 * Contract for a school's expense categories: create, paged search, update, delete, and a short
 * list for selection controls.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Expenses;

public interface IExpenseCategoryService
{
    Task<Result<ExpenseCategoryDto>> CreateAsync(Guid schoolId, CreateExpenseCategoryRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// search is optional, and paging defaults to the first page of 20 rows.
    /// </summary>
    Task<PagedResult<ExpenseCategoryDto>> GetAllAsync(Guid schoolId, int page = 1, int pageSize = 20, string? search = null, CancellationToken cancellationToken = default);
    Task<Result<ExpenseCategoryDto>> UpdateAsync(Guid schoolId, Guid id, UpdateExpenseCategoryRequest request, CancellationToken cancellationToken = default);
    Task<Result> DeleteAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a plain list with no paging and no Result wrapper, unlike GetAllAsync.
    /// </summary>
    Task<List<ExpenseCategorySelectDto>> GetSelectAsync(Guid schoolId, CancellationToken cancellationToken = default);
}
