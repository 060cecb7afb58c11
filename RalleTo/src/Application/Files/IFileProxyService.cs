/*
 * Contract for storing files behind proxy URLs. Upload returns a string; later calls resolve by
 * id, download or delete by a proxyUrl string, and expired files are purged once a grace period
 * has passed.
 */
namespace RalleTo.Application.Files;

public interface IFileProxyService
{
    Task<string> UploadAsync(Guid schoolId, Stream content, string category, string fileName, string contentType, TimeSpan? expiry = null, CancellationToken cancellationToken = default);
    Task<ResolvedFile> ResolveAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Needs an organizationId and an explicit expiry, unlike ResolveAsync.
    /// </summary>
    Task<string> ResolveAssessUploadAsync(Guid id, Guid organizationId, TimeSpan expiry, CancellationToken cancellationToken = default);
    Task<byte[]> DownloadAsync(string proxyUrl, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns an int count.
    /// </summary>
    Task<int> DeleteExpiredAsync(TimeSpan gracePeriod, CancellationToken cancellationToken = default);
    Task DeleteAsync(string proxyUrl, CancellationToken cancellationToken = default);
}
