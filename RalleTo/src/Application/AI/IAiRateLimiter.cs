namespace RalleTo.Application.AI;

/// <summary>Process-wide gate on concurrent outbound Anthropic calls.</summary>
public interface IAiRateLimiter
{
    /// <summary>
    /// Waits for a slot. Returns false when no slot could be taken.
    /// </summary>
    Task<bool> TryAcquireAsync(CancellationToken cancellationToken = default);
}
