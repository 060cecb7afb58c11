using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Schools;

public class PortalResolverService(IApplicationDbContext db, IConfiguration config) : IPortalResolverService
{
    private static readonly HashSet<string> ReservedSubdomains = new(StringComparer.OrdinalIgnoreCase)
    {
        "platform", "www", "api", "schools", "app", "console", "parent"
    };

    /// <summary>
    /// Resolves a request host to a school, returning null when neither a custom domain nor a
    /// subdomain slug matches.
    /// </summary>
    public async Task<School?> ResolvePortalSchoolAsync(string host, CancellationToken cancellationToken = default)
    {
        // ── 1. Exact match against a custom domain ───────────────────────────
        var byDomain = await db.Schools
            .FirstOrDefaultAsync(s => s.Domain == host, cancellationToken);

        // A custom domain wins over the subdomain pattern, so it is checked first.
        if (byDomain is not null)
            return byDomain;

        // ── 2. Subdomain pattern match: {slug}.{RootDomain} ──────────────────
        var slug = TryGetSubdomainSlug(host);

        // Null covers reserved names, the bare root domain and foreign hosts.
        if (slug is null)
            return null;

        return await db.Schools
            .FirstOrDefaultAsync(s => s.Slug == slug, cancellationToken);
    }

    /// <summary>
    /// If the host ends with .{RootDomain}, return the leading label as the
    /// school slug. Returns null for reserved subdomains, the root domain itself,
    /// or hosts that don't end with the root pattern.
    /// </summary>
    private string? TryGetSubdomainSlug(string host)
    {
        // Without a configured root domain, only custom domains can resolve.
        var rootDomain = config["App:RootDomain"];

        if (string.IsNullOrEmpty(rootDomain))
            return null;

        var suffix = $".{rootDomain}";

        if (!host.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            return null;

        // For "greenfield.{RootDomain}" this strips the suffix, leaving "greenfield".
        var subdomain = host[..^suffix.Length];

        // No subdomain portion or multi-level subdomain
        // (e.g. "a.b.{RootDomain}") — not a valid school portal host.
        if (string.IsNullOrEmpty(subdomain) || subdomain.Contains('.'))
            return null;

        if (ReservedSubdomains.Contains(subdomain))
            return null;

        // Lowercased so slug matching ignores the host's casing.
        return subdomain.ToLowerInvariant();
    }
}
