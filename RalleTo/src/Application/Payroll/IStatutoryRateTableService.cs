/*
 * Lists all statutory rate tables and creates new ones; creation returns the resulting table DTO
 * wrapped in a Result.
 */
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Payroll;

public interface IStatutoryRateTableService
{
    Task<IReadOnlyList<StatutoryRateTableDto>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<Result<StatutoryRateTableDto>> CreateAsync(CreateStatutoryRateTableRequest request, CancellationToken cancellationToken = default);
}
