/*
 * Contract for recording and reporting a school's expenses. The same ExpenseQuery type drives the
 * listing, the summary and both exports, so a summary or an export can be built from the same
 * filters as the list the user is viewing.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Expenses;

public interface IExpenseService
{
    /// <summary>
    /// Only creation takes an actor; UpdateAsync and DeleteAsync take none.
    /// </summary>
    Task<Result<ExpenseDto>> CreateAsync(Guid schoolId, CreateExpenseRequest request, string actor, CancellationToken cancellationToken = default);
    Task<PagedResult<ExpenseDto>> GetAllAsync(Guid schoolId, ExpenseQuery query, CancellationToken cancellationToken = default);
    Task<Result<ExpenseDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
    Task<Result<ExpenseDto>> UpdateAsync(Guid schoolId, Guid id, UpdateExpenseRequest request, CancellationToken cancellationToken = default);
    Task<Result> DeleteAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the summary directly rather than wrapped in a Result.
    /// </summary>
    Task<ExpenseSummaryDto> GetSummaryAsync(Guid schoolId, ExpenseQuery query, CancellationToken cancellationToken = default);
    Task<Result<RalleTo.Application.Common.FileDownloadDto>> ExportAsync(Guid schoolId, ExpenseQuery query, CancellationToken cancellationToken = default);
    /// <summary>
    /// Same query and return shape as ExportAsync; only the name marks its output as PDF.
    /// </summary>
    Task<Result<RalleTo.Application.Common.FileDownloadDto>> ExportPdfAsync(Guid schoolId, ExpenseQuery query, CancellationToken cancellationToken = default);
}
