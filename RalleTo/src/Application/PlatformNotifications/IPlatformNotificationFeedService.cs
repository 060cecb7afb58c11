using RalleTo.Application.Common;

namespace RalleTo.Application.PlatformNotifications;

/// <summary>
/// Reads and maintains the platform-admin notification feed: all notifications, newest first, joined against
/// the per-admin <c>PlatformNotificationRead</c> table so read state is per-user. Callers are
/// identified by their <c>platform_admin</c> entity id, not a <c>SchoolUser</c> id, unlike their
/// school-side counterpart.
/// </summary>
public interface IPlatformNotificationFeedService
{
    /// <summary>
    /// kinds is an optional filter placed after the cancellation token, so callers pass it by name;
    /// null means every kind.
    /// </summary>
    Task<PagedResult<PlatformNotificationDto>> GetFeedAsync(Guid adminId, int page, int pageSize, CancellationToken cancellationToken = default, IReadOnlyCollection<string>? kinds = null);
    Task<PlatformNotificationSummaryDto> GetSummaryAsync(Guid adminId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Read state is stored per admin, so marking everything read affects only adminId's view.
    /// </summary>
    Task MarkAllReadAsync(Guid adminId, CancellationToken cancellationToken = default);
}
