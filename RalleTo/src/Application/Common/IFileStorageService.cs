/*
 * Contract for storing objects under string keys: upload a stream with its content type, read the
 * bytes back, hand out public or time-limited download URLs, and delete either one key or every
 * key under a prefix.
 */
namespace RalleTo.Application.Common;

public interface IFileStorageService
{
    Task<string> UploadAsync(Stream content, string key, string contentType, CancellationToken cancellationToken = default);
    string GetPresignedDownloadUrl(string key, TimeSpan expiry, string? fileName = null);
    string GetPublicUrl(string key);
    Task<byte[]> DownloadAsync(string key, CancellationToken cancellationToken = default);
    Task DeleteAsync(string key, CancellationToken cancellationToken = default);
    Task<int> DeleteByPrefixAsync(string prefix, CancellationToken cancellationToken = default);
}
