/*
 * Declares a cache for the public plan list. A null result from get means that no list is cached.
 */
using RalleTo.Application.Plans;

namespace RennoRex.Caching;

public interface IPublicPlansCache
{
    Task<IReadOnlyList<PlanDto>?> GetAsync(CancellationToken cancellationToken = default);
    Task SetAsync(IReadOnlyList<PlanDto> plans, CancellationToken cancellationToken = default);
    Task InvalidateAsync(CancellationToken cancellationToken = default);
}
