/*
 * Declares slug availability checks plus reserving, releasing and retiring slugs per slug kind and
 * owner id.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Slugs;

public interface ISlugService
{
    Task<string> CheckAvailableAsync(string slug, int minLength = 1, CancellationToken cancellationToken = default);
    Task<bool> IsAvailableAsync(string slug, CancellationToken cancellationToken = default);
    /// <summary>
    /// Reserve alone is synchronous, and release and retire find the slug by kind and owner rather
    /// than by slug text.
    /// </summary>
    void Reserve(string slug, TenantSlugKind kind, Guid ownerId);
    Task ReleaseAsync(TenantSlugKind kind, Guid ownerId, CancellationToken cancellationToken = default);
    Task RetireAsync(TenantSlugKind kind, Guid ownerId, CancellationToken cancellationToken = default);
}
