using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Files;

/// <inheritdoc cref="IFileProxyService"/>
public class FileProxyService : IFileProxyService
{
    /// <summary>
    /// Upper bound on expired files removed per background cleanup run. Bounds both the
    /// query and the per-file <see cref="IFileStorageService.DeleteAsync"/> round-trips;
    /// any expired backlog simply drains over subsequent runs.
    /// </summary>
    private const int MaxCleanupBatchSize = 200;

    /// <summary>
    /// How long to cache a <em>permanent</em> file's public URL, keyed by file id
    /// (<c>file:permanent:{id}</c>). This keeps the common resolution path off a database
    /// query per request. A permanent file has no expiry, so its URL is a static function
    /// of the row's key. The TTL is only there so that a row removed by background cleanup
    /// eventually stops being resolvable rather than serving a cached URL indefinitely.
    /// </summary>
    private static readonly TimeSpan PermanentUrlCacheDuration = TimeSpan.FromHours(6);

    private readonly IApplicationDbContext _db;
    private readonly IAppCache _cache;
    private readonly IFileStorageService _storage;
    private readonly IHostEnvironment _environment;
    private readonly IConfiguration _config;
    private readonly ILogger<FileProxyService> _logger;
    private readonly SemaphoreSlim _lookupGate = new(1, 1);

    public FileProxyService(
        IApplicationDbContext db,
        IAppCache cache,
        IFileStorageService storage,
        IHostEnvironment environment,
        IConfiguration config,
        ILogger<FileProxyService> logger)
    {
        _db = db;
        _cache = cache;
        _storage = storage;
        _environment = environment;
        _config = config;
        _logger = logger;
    }

    public async Task<string> UploadAsync(
        Guid schoolId,
        Stream content,
        string category,
        string fileName,
        string contentType,
        TimeSpan? expiry = null,
        CancellationToken cancellationToken = default)
    {
        // Preserve the caller's extension only (never the full name) in the storage key;
        // the original name is kept on the row.
        var key = $"Renvovex/{_environment.EnvironmentName}/schools/{schoolId}/{category}/" +
                  $"{Guid.NewGuid()}{Path.GetExtension(fileName)}";

        // The storage write comes before the row is saved, so a failed upload leaves no row
        // pointing at a missing object.
        try
        {
            await _storage.UploadAsync(content, key, contentType, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to upload {Category} file to storage for school {SchoolId}.", category, schoolId);
            throw new FileUploadException(
                "We couldn't upload the file right now. Please try again.", ex);
        }

        var file = new StoredFile
        {
            Key = key,
            FileName = fileName,
            ExpiresAt = expiry is null ? null : DateTimeOffset.UtcNow.Add(expiry.Value),
        };

        _db.StoredFiles.Add(file);
        // Id is read after saving, so the serve link is built only once the row exists.
        await _db.SaveChangesAsync(cancellationToken);

        return BuildProxyUrl(file.Id);
    }

    public async Task<ResolvedFile?> ResolveAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Cheap path first: a permanent file resolves to the same public URL (its key is
        // immutable), so this is cached and the common path does not touch the database.
        var cachedUrl = await _cache.GetAsync<string>(PermanentCacheKey(id), cancellationToken);
        if (cachedUrl is not null)
        {
            return new ResolvedFile(cachedUrl, IsPermanent: true, ExpiresAt: null);
        }

        var file = await FindLiveAsync(id, cancellationToken);
        if (file is null) return null;

        if (file.ExpiresAt is { } expiresAt)
        {
            // Recomputed on every miss, never cached - the signature embeds a wall-clock
            // expiry, so caching it would serve expired links.
            var downloadFileName = file.FileName;
            // Positive here, because FindLiveAsync already dropped files whose expiry has passed.
            var validity = expiresAt - DateTimeOffset.UtcNow;
            return new ResolvedFile(
                _storage.GetPresignedDownloadUrl(file.Key, validity, downloadFileName),
                IsPermanent: false,
                ExpiresAt: expiresAt);
        }

        var url = _storage.GetPublicUrl(file.Key);
        // Only permanent URLs reach this cache, so a cache hit can always be reported as
        // permanent.
        await _cache.SetAsync(PermanentCacheKey(id), url, PermanentUrlCacheDuration, cancellationToken);
        return new ResolvedFile(url, IsPermanent: true, ExpiresAt: null);
    }

    public async Task<string?> ResolveAssessUploadAsync(
        Guid id,
        Guid organizationId,
        TimeSpan expiry,
        CancellationToken cancellationToken = default)
    {
        var file = await FindLiveAsync(id, cancellationToken);
        if (file is null) return null;

        // Scopes the file to the caller's organization by key path, since the row holds no
        // organization column; a file from another school or category resolves as missing.
        if (!file.Key.Contains($"/schools/{organizationId}/assess-uploads/",
                StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        return _storage.GetPresignedDownloadUrl(file.Key, expiry, file.FileName);
    }

    public async Task<byte[]?> DownloadAsync(string proxyUrl, CancellationToken cancellationToken = default)
    {
        // Takes the last path segment as the id, so both ".../files/{id}" and ".../files/{id}/"
        // parse; anything else is treated as not found.
        if (string.IsNullOrWhiteSpace(proxyUrl) || !Guid.TryParse(proxyUrl.TrimEnd('/').Split('/').Last(), out var id))
        {
            return null;
        }

        // Reports fetch several files side by side through this one scoped service, so its database
        // context is used by one lookup at a time; the storage downloads still run in parallel.
        StoredFile? file;
        await _lookupGate.WaitAsync(cancellationToken);
        try { file = await FindLiveAsync(id, cancellationToken); }
        finally { _lookupGate.Release(); }
        return file is null ? null : await _storage.DownloadAsync(file.Key, cancellationToken);
    }

    /// <summary>
    /// Cache key for a permanent file's resolved URL.
    /// </summary>
    private static string PermanentCacheKey(Guid id) => $"file:permanent:{id}";

    /// <summary>
    /// Loads a stored file that exists and has not lapsed. The single place the expiry rule
    /// lives on the read path, so resolution and downloading cannot diverge on what counts
    /// as a missing file.
    /// </summary>
    private async Task<StoredFile?> FindLiveAsync(Guid id, CancellationToken cancellationToken)
    {
        var file = await _db.StoredFiles.FirstOrDefaultAsync(f => f.Id == id, cancellationToken);
        if (file is null) return null;

        // Expired but not yet cleaned up: treat as gone rather than serving a dead link.
        // The row is removed on a later cleanup pass (see DeleteExpiredAsync).
        if (file.ExpiresAt is { } expiresAt && expiresAt <= DateTimeOffset.UtcNow) return null;

        return file;
    }

    /// <summary>
    /// The serve URL for a stored file, derived from the API's own base URL so it always
    /// points at the real endpoint.
    /// </summary>
    private string BuildProxyUrl(Guid id)
    {
        // With no base URL configured this yields a relative "/files/{id}" link.
        var baseUrl = (_config["App:ApiBaseUrl"] ?? string.Empty).TrimEnd('/');
        return $"{baseUrl}/files/{id}";
    }

    /// <inheritdoc />
    public async Task<int> DeleteExpiredAsync(TimeSpan gracePeriod, CancellationToken cancellationToken = default)
    {
        // The grace period keeps just-expired rows for a while, e.g. a 1-day grace at noon removes
        // only files that expired before noon yesterday.
        var cutoff = DateTimeOffset.UtcNow - gracePeriod;

        var expired = await _db.StoredFiles
            .Where(f => f.ExpiresAt != null && f.ExpiresAt <= cutoff)
            .OrderBy(f => f.ExpiresAt)
            .Take(MaxCleanupBatchSize)
            .ToListAsync(cancellationToken);

        var deleted = 0;
        foreach (var file in expired)
        {
            try
            {
                await _storage.DeleteAsync(file.Key, cancellationToken);
            }
            catch (Exception ex)
            {
                // Leave the row in place so the next run retries - deleting the row here
                // would orphan the object copy with no reference left to find it by.
                _logger.LogWarning(ex, "Failed to delete expired file {Key} from storage - will retry next run.", file.Key);
                // Only files whose object was deleted are removed, so the count matches rows
                // actually dropped.
                continue;
            }

            _db.StoredFiles.Remove(file);
            deleted++;
        }

        if (deleted > 0)
        {
            // One save for the whole batch; skipped when nothing was deleted.
            await _db.SaveChangesAsync(cancellationToken);
        }

        return deleted;
    }

    /// <inheritdoc />
    public async Task DeleteAsync(string proxyUrl, CancellationToken cancellationToken = default)
    {
        // Same id parsing as DownloadAsync; an unparseable link is a silent no-op.
        if (string.IsNullOrWhiteSpace(proxyUrl) || !Guid.TryParse(proxyUrl.TrimEnd('/').Split('/').Last(), out var id))
        {
            return;
        }

        // Unlike reads, this looks up expired rows too, so a lapsed file can still be deleted
        // explicitly.
        var file = await _db.StoredFiles.FirstOrDefaultAsync(f => f.Id == id, cancellationToken);
        if (file is null) return;

        try
        {
            await _storage.DeleteAsync(file.Key, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Here the row is removed even if storage fails, so the serve link stops resolving.
            _logger.LogWarning(ex, "Failed to delete file {Key} from storage - removing its row anyway.", file.Key);
        }

        // Evicts the cached permanent URL before the row goes, so ResolveAsync cannot keep serving
        // it from cache.
        await _cache.RemoveAsync(PermanentCacheKey(id), cancellationToken);

        _db.StoredFiles.Remove(file);
        await _db.SaveChangesAsync(cancellationToken);
    }
}
