/*
 * Declares a cache for public assessment pricing. Get returns null when nothing is stored, set
 * stores it, and invalidate drops it.
 */
using RalleTo.Application.Assess;

namespace RennoRex.Caching;

public interface IPublicAssessPricingCache
{
    Task<PublicAssessPricingDto?> GetAsync(CancellationToken cancellationToken = default);
    Task SetAsync(PublicAssessPricingDto pricing, CancellationToken cancellationToken = default);
    Task InvalidateAsync(CancellationToken cancellationToken = default);
}
