/*
 * Serves key-value settings from the AppInformation table through a shared cache. Reads check the
 * cache first, then fall back to a single-row query whose result is cached for five minutes,
 * including a missing key. The typed getters parse that string. Writes insert or update the row,
 * save, and then evict the cache entry so the next read reloads it. GetAllAsync reads the table
 * directly and skips the cache.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Entities;
namespace RalleTo.Application.Common;
public class AppInformationService : IAppInformationService
{
    private static readonly TimeSpan CacheTtl = TimeSpan.FromMinutes(5);
    private readonly IApplicationDbContext _db;
    private readonly IAppCache _cache;
    public AppInformationService(IApplicationDbContext db, IAppCache cache) { _db = db; _cache = cache; }
    public async Task<string?> GetStringAsync(string key, CancellationToken cancellationToken = default)
    {
        // Cache the fact that a key is absent too (Value may be null).
        var cached = await _cache.GetAsync<CachedValue>(CacheKey(key), cancellationToken);
        // A hit returns even when Value is null, so a missing key doesn't go back to the database
        // until the entry expires.
        if (cached is not null) return cached.Value;
        var value = await _db.AppInformation.Where(x => x.Key == key).Select(x => x.Value).FirstOrDefaultAsync(cancellationToken);
        await _cache.SetAsync(CacheKey(key), new CachedValue(value), CacheTtl, cancellationToken);
        return value;
    }
    public async Task<int?> GetIntAsync(string key, CancellationToken cancellationToken = default)
        => int.TryParse(await GetStringAsync(key, cancellationToken), out var n) ? n : null;
    public async Task<decimal?> GetDecimalAsync(string key, CancellationToken cancellationToken = default)
        => decimal.TryParse(await GetStringAsync(key, cancellationToken), out var n) ? n : null;
    public async Task SetAsync(string key, string? value, CancellationToken cancellationToken = default)
    {
        var row = await _db.AppInformation.FirstOrDefaultAsync(x => x.Key == key, cancellationToken);
        if (row is null)
        {
            row = new AppInformation { Key = key, Value = value };
            _db.AppInformation.Add(row);
        }
        else
        {
            row.Value = value;
            row.UpdatedAt = DateTimeOffset.UtcNow;
        }
        await _db.SaveChangesAsync(cancellationToken);
        // Evicting after the save means any read that repopulates the entry sees the committed
        // value.
        await _cache.RemoveAsync(CacheKey(key), cancellationToken);
    }
    public async Task<IDictionary<string, string?>> GetAllAsync(CancellationToken cancellationToken = default)
        => (await _db.AppInformation.AsNoTracking().ToListAsync(cancellationToken)).ToDictionary(x => x.Key, x => x.Value);
    private static string CacheKey(string k) => $"appinfo:{k}";
    private sealed record CachedValue(string? Value);
}
