using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace RennoRex.Caching;

/// <summary>
/// In-memory snapshot of the custom domains registered across the whole platform, read host-level
/// (tenant-free). The snapshot is reloaded lazily once it is older than its TTL, under a try-lock so
/// only one caller reloads while the others keep serving the previous snapshot.
/// </summary>
public sealed class CustomDomainCache : RalleTo.Application.Common.ICustomDomainRegistry
{
    /// <summary>
    /// Once a snapshot is older than five minutes the next lookup tries to reload it, so a domain
    /// that was added or removed elsewhere is seen here within about five minutes unless Invalidate
    /// is called.
    /// </summary>
    private static readonly TimeSpan Ttl = TimeSpan.FromMinutes(5);

    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<CustomDomainCache> _logger;
    private readonly object _refreshLock = new();

    private HashSet<string> _domains = new(StringComparer.OrdinalIgnoreCase);
    private DateTimeOffset _loadedAt = DateTimeOffset.MinValue;

    public CustomDomainCache(IServiceScopeFactory scopeFactory, ILogger<CustomDomainCache> logger)
    {
        _scopeFactory = scopeFactory;
        _logger = logger;
    }

    public bool IsKnownDomain(string host)
    {
        // The snapshot is read once up front, so a caller that loses the try-lock still gets a
        // complete set from before or after the swap, never a half-built one.
        var snapshot = Volatile.Read(ref _domains);
        if (DateTimeOffset.UtcNow - _loadedAt > Ttl)
        {
            var refreshed = Refresh();
            if (refreshed is not null) snapshot = refreshed;
        }
        return snapshot.Contains(host);
    }

    /// <summary>
    /// Loads the snapshot once at start from the two address columns, so the first lookups need no
    /// reload. The platform's own host is not a custom domain and is left out.
    /// </summary>
    public async Task PrewarmAsync(IQueryable<string> primary, IQueryable<string> secondary, string? appHost)
    {
        var loaded = (await primary.Concat(secondary).ToListAsync()).ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (appHost is not null) loaded.Remove(appHost);
        Volatile.Write(ref _domains, loaded);
        _loadedAt = DateTimeOffset.UtcNow;
    }

    /// <summary>
    /// Forcing the load time back to the minimum makes the very next lookup stale, which triggers a
    /// reload.
    /// </summary>
    public void Invalidate() => _loadedAt = DateTimeOffset.MinValue;

    private HashSet<string>? Refresh()
    {
        // Only one thread reloads at a time; a thread that loses the race returns null and keeps
        // using the snapshot it has already read.
        if (!Monitor.TryEnter(_refreshLock)) return null;
        try
        {
            // Another thread may have reloaded while this one was waiting, so staleness is checked
            // again before querying.
            if (DateTimeOffset.UtcNow - _loadedAt <= Ttl) return Volatile.Read(ref _domains);

            using var scope = _scopeFactory.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<RalleTo.Application.Common.IApplicationDbContext>();

            // Platform-wide: both address columns are consulted, and a host is known when either matches.
            var primary = db.Schools.AsNoTracking()
                .Where(s => s.Domain != null)
                .Select(s => s.Domain!);
            var secondary = db.Schools.AsNoTracking()
                .Where(s => s.ParentDomain != null)
                .Select(s => s.ParentDomain!);
            // Duplicates across the two columns collapse into one entry, and matching ignores
            // case.
            var loaded = primary.Concat(secondary).ToHashSet(StringComparer.OrdinalIgnoreCase);

            // A whole new set is published, so readers never see it while it is being filled.
            Volatile.Write(ref _domains, loaded);
            _loadedAt = DateTimeOffset.UtcNow;
            return loaded;
        }
        catch (Exception ex)
        {
            // On failure the load time stays unchanged, so the following lookup tries to reload
            // again.
            _logger.LogWarning(ex, "Failed to refresh the custom-domain cache; serving the previous snapshot.");
            return null;
        }
        finally
        {
            Monitor.Exit(_refreshLock);
        }
    }
}
