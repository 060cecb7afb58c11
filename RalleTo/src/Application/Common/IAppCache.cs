/*
 * Declares an async key-based cache where each stored entry gets its own time-to-live.
 */
namespace RalleTo.Application.Common;

/// <summary>
/// Cache léger avec TTL.
/// </summary>
public interface IAppCache
{
    /// <summary>
    /// For a value type T, T? is just T here, so a miss may look like a stored default value.
    /// </summary>
    Task<T?> GetAsync<T>(string key, CancellationToken cancellationToken = default);

    Task SetAsync<T>(string key, T value, TimeSpan ttl, CancellationToken cancellationToken = default);

    Task RemoveAsync(string key, CancellationToken cancellationToken = default);
}
