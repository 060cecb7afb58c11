using RalleTo.Domain.Entities;

namespace RalleTo.Application.Schools;

/// <summary>
/// host is nullable; per the contract, an unmatched host yields null rather than a failure.
/// </summary>
public interface IPortalResolverService
{
    /// <summary>
    /// Resolves the active school a public, no-auth request is allowed to act on, by
    /// the request's own sending host (custom domain or platform subdomain) — never by
    /// a slug the request itself supplies, so a caller can't reach across tenants.
    /// Returns null if the host matches no school, or matches an inactive/deleted one.
    /// </summary>
    Task<School?> ResolvePortalSchoolAsync(string? host, CancellationToken cancellationToken = default);
}
