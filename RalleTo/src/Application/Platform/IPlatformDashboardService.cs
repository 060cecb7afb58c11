namespace RalleTo.Application.Platform;

/// <summary>
/// Central aggregator for the platform admin dashboard. Returns the entire
/// payload in one round trip so the page renders from a single response,
/// with no follow-up calls.
/// </summary>
/// <remarks>
/// Two policies are baked into every method on this service, because the
/// behaviour is easy to reinvent (and to get wrong):
/// <list type="number">
///   <item>
///     <description>
///       Never-throws. The cached path (in particular) must always return a
///       payload, because it sits in front of the dashboard with no stale-cache
///       fallback of its own. A dependency that's down contributes its zero
///       values rather than 500-ing the whole page.
///     </description>
///   </item>
///   <item>
///     <description>
///       Soft-deleted rows are excluded from every count and series. Constructs
///       like <c>IsDeleted != 0</c> read more directly in Postgres than EF's
///       <c>HasQueryFilter(p =&gt; p.DeletedAt == null)</c> at the call site.
///     </description>
///   </item>
/// </list>
/// </remarks>
public interface IPlatformDashboardService
{
    /// <summary>
    /// Cold-path entry point. Pulls every stat in parallel over a fresh
    /// <c>DbContext</c> per query (a single <c>DbContext</c> can't safely
    /// multiplex concurrent queries). Cached 30 min by the controller; expected
    /// end-to-end latency is 5–10s on remote DBs, sub-200ms on local.
    /// </summary>
    Task<PlatformDashboardDto> GetAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Forced variant that bypasses any caller-level cache and calls every
    /// external (SMS/email) balance provider fresh, rather than serving
    /// snapshot rows already recorded by a recent refresh pass. Used by the
    /// on-demand refresh endpoint behind the dashboard's UI refresh button,
    /// where callers explicitly want live numbers. Same never-throws policy
    /// as <see cref="GetAsync"/>.
    /// </summary>
    Task<PlatformDashboardDto> RefreshExternalAsync(CancellationToken cancellationToken = default);
}
