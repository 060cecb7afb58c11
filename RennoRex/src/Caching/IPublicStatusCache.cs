/*
 * Declares a cache for public status data. A null result from get means that no status is cached.
 */
using RalleTo.Application.StatusPage;

namespace RennoRex.Caching;

public interface IPublicStatusCache
{
    Task<PublicStatusDto?> GetAsync(CancellationToken cancellationToken = default);
    Task SetAsync(PublicStatusDto status, CancellationToken cancellationToken = default);
    Task InvalidateAsync(CancellationToken cancellationToken = default);
}
