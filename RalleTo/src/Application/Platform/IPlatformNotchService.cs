namespace RalleTo.Application.Platform;

/// <summary>
/// Computes the cross-area "things that need attention" summary used by the
/// platform admin notch. Sums counts from each area's existing badge
/// endpoint (Remarks today; Finance and Subscriptions as those modules
/// land) and returns a single payload the web client can render.
/// </summary>
public interface IPlatformNotchService
{
    /// <summary>
    /// One call returns the whole summary, so the client never sums per-area badge counts itself.
    /// </summary>
    Task<PlatformNotchSummaryDto> GetSummaryAsync(CancellationToken cancellationToken = default);
}
