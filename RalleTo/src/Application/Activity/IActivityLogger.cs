namespace RalleTo.Application.Activity;

/// <summary>Write path that records an activity notice.</summary>
public interface IActivityLogger
{
    /// <summary>
    /// With a null audienceUserId the notice is not aimed at one user; actorEmail may be null for
    /// actions with no person behind them.
    /// </summary>
    Task LogAsync(Guid schoolId, string? actorEmail, string action, string summary, Guid? audienceUserId = null,
        CancellationToken cancellationToken = default);
}
