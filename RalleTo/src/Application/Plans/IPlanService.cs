/*
 * Defines plan catalogue operations: a full list, a paged slice filtered by a search string,
 * lookup by id or by code, creation, update and deletion. Create and update take an UpsertPlanDto
 * and an actor string and return a Result, while reads return plain DTOs.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Plans;

public interface IPlanService
{
    Task<IReadOnlyList<PlanDto>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<PagedResult<PlanDto>> GetPagedAsync(int page, int pageSize, string search, CancellationToken cancellationToken = default);
    Task<PlanDto> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<Result<PlanDto>> CreateAsync(UpsertPlanDto dto, string actor, CancellationToken cancellationToken = default);
    Task<Result<PlanDto>> UpdateAsync(Guid id, UpsertPlanDto dto, string actor, CancellationToken cancellationToken = default);
    Task<PlanDto> GetByCodeAsync(string code, CancellationToken cancellationToken = default);
    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);
}
