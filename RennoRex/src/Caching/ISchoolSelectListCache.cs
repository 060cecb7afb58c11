/*
 * Declares a per-school cache keyed by a kind string plus school id, holding any reference type,
 * with get, set and invalidate.
 */
namespace RennoRex.Caching;

public interface ISchoolSelectListCache
{
    Task<T?> GetAsync<T>(string kind, Guid schoolId, CancellationToken cancellationToken = default)
        where T : class;

    Task SetAsync<T>(string kind, Guid schoolId, T value, CancellationToken cancellationToken = default)
        where T : class;

    Task InvalidateAsync(string kind, Guid schoolId, CancellationToken cancellationToken = default);
}

/// <summary>
/// Kind strings passed as the first key part, so class and subject lists are cached under separate
/// keys.
/// </summary>
public static class SelectCacheKinds
{
    public const string Classes = "classes";
    public const string Subjects = "subjects";
}
