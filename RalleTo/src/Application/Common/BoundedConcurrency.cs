/*
 * Maps a list through an async selector, with a semaphore limiting how many calls run at once.
 */
namespace RalleTo.Application.Common;
/// <summary>
/// Maps a collection with at most <c>maxConcurrency</c> selector invocations in flight.
/// </summary>
public static class BoundedConcurrency
{
    public static async Task<TResult[]> MapAsync<TSource, TResult>(
        IReadOnlyList<TSource> source,
        int maxConcurrency,
        Func<TSource, CancellationToken, Task<TResult>> selector,
        CancellationToken cancellationToken = default)
    {
        var results = new TResult[source.Count];
        using var gate = new SemaphoreSlim(maxConcurrency);
        await Task.WhenAll(source.Select(async (item, index) =>
        {
            await gate.WaitAsync(cancellationToken);
            // Each task writes only its own index, so results keep source order whatever the
            // completion order. Releasing in finally frees the slot when the selector throws.
            try { results[index] = await selector(item, cancellationToken); }
            finally { gate.Release(); }
        }));
        return results;
    }
}
