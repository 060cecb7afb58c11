namespace RalleTo.Application.Assess;

/// <summary>
/// Counts wrong sitting codes per key — the seam between the throttle and its store.
/// </summary>
public interface IAssessGuessThrottle
{
    /// <summary>
    /// True once the key has reached the limit of wrong codes.
    /// </summary>
    Task<bool> IsBlockedAsync(
        string key,
        int limit);

    /// <summary>
    /// Counts one more wrong code against the key for the given window.
    /// </summary>
    Task RecordFailureAsync(
        string key,
        TimeSpan window);
}
