/*
 * Pages a school's activity rows for one user, counts the unread ones and marks them all read,
 * using one timestamp on the user row as the dividing line. Both readers fetch that timestamp
 * through GetLastSeenAsync and filter through Scope. As a result, a row counted unread in the
 * summary is the same row shown unread in the feed. MarkAllReadAsync moves the timestamp to now.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Activity;

/// <summary>
/// The staff notification panel: activity rows of the school, newest first. Read state is the
/// user's LastSeenActivityAt watermark; anything logged after it is unread.
/// </summary>
public class ActivityFeedService(IApplicationDbContext db) : IActivityFeedService
{
    public async Task<PagedResult<ActivityLogDto>> GetFeedAsync(Guid schoolId, Guid userId, bool canViewAll, int page, int pageSize,
        CancellationToken cancellationToken = default)
    {
        // A page of 0 or below becomes 1 and sizes clamp to 1..100, so a request for 500 rows gets
        // 100.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        // Read once up front and folded into the projection; null, for a user who never marked or
        // does not exist, leaves every row unread.
        var lastSeen = await GetLastSeenAsync(userId, cancellationToken);
        var query = Scope(schoolId, userId, canViewAll);
        // Counted before Skip and Take, so TotalCount covers the whole scope, not just this page.
        var totalCount = await query.CountAsync(cancellationToken);
        var items = await query
            .OrderByDescending(a => a.CreatedAt)
            .Skip((page - 1) * pageSize).Take(pageSize)
            .Select(a => new ActivityLogDto
            {
                Id = a.Id,
                ActorName = a.ActorName,
                Action = a.Action,
                Summary = a.Summary,
                IsRead = lastSeen != null && a.CreatedAt <= lastSeen,
                CreatedAt = a.CreatedAt
            })
            .ToListAsync(cancellationToken);

        return new PagedResult<ActivityLogDto> { Items = items, Page = page, PageSize = pageSize, TotalCount = totalCount };
    }

    public async Task<ActivitySummaryDto> GetSummaryAsync(Guid schoolId, Guid userId, bool canViewAll,
        CancellationToken cancellationToken = default)
    {
        var lastSeen = await GetLastSeenAsync(userId, cancellationToken);
        var query = Scope(schoolId, userId, canViewAll);
        // Strictly after the watermark, matching the feed, where a row stamped exactly at the
        // watermark counts as read.
        if (lastSeen is { } seen)
            query = query.Where(a => a.CreatedAt > seen);

        return new ActivitySummaryDto
        {
            UnreadCount = await query.CountAsync(cancellationToken),
            LastSeenAt = lastSeen
        };
    }

    public async Task MarkAllReadAsync(Guid userId, CancellationToken cancellationToken = default)
    {
        var user = await db.SchoolUsers.FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        // An unknown user id returns quietly and writes nothing.
        if (user is null) return;

        user.LastSeenActivityAt = DateTimeOffset.UtcNow;
        await db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Without canViewAll a user sees only rows aimed at them or written by them.
    /// </summary>
    private IQueryable<ActivityLog> Scope(Guid schoolId, Guid userId, bool canViewAll)
    {
        var query = db.ActivityLogs.AsNoTracking().Where(a => a.SchoolId == schoolId);
        return canViewAll
            ? query
            : query.Where(a => a.AudienceUserId == userId || a.ActorUserId == userId);
    }

    private Task<DateTimeOffset?> GetLastSeenAsync(Guid userId, CancellationToken cancellationToken) =>
        db.SchoolUsers.Where(u => u.Id == userId).Select(u => u.LastSeenActivityAt).FirstOrDefaultAsync(cancellationToken);
}
