/*
 * Reads a school's activity feed for one user, where canViewAll widens the scope, and marks that
 * user's notices as read.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Activity;

public interface IActivityFeedService
{
    Task<PagedResult<ActivityLogDto>> GetFeedAsync(Guid schoolId, Guid userId, bool canViewAll, int page, int pageSize,
        CancellationToken cancellationToken = default);

    Task<ActivitySummaryDto> GetSummaryAsync(Guid schoolId, Guid userId, bool canViewAll,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes only the user id, with no school, so the read marker is keyed by user alone.
    /// </summary>
    Task MarkAllReadAsync(Guid userId, CancellationToken cancellationToken = default);
}
