/*
 * Serves an admin a paged notification feed and an unread count, and lets them mark everything
 * read, all through one per-admin timestamp read by GetLastSeenAsync. The feed and the summary
 * both load that timestamp first, then compare each notification's CreatedAt with it.
 * MarkAllReadAsync moves it to the current UTC time. No notification row is written by any of
 * these methods, so read state is different for each admin.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;

namespace RalleTo.Application.PlatformNotifications;

/// <summary>
/// Read state is the admin's LastSeenNotificationsAt watermark: notifications created after it are
/// unread for that admin only.
/// </summary>
public class PlatformNotificationFeedService(IApplicationDbContext db) : IPlatformNotificationFeedService
{
    public async Task<PagedResult<PlatformNotificationDto>> GetFeedAsync(Guid adminId, int page, int pageSize, CancellationToken cancellationToken = default, IReadOnlyCollection<string>? kinds = null)
    {
        // Out-of-range paging is corrected rather than rejected: for example, page 0 with size 500
        // becomes page 1 with size 100.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        var lastSeen = await GetLastSeenAsync(adminId, cancellationToken);
        var query = db.PlatformNotifications.AsNoTracking();
        // A null or empty kinds list means no filter; otherwise only notifications whose Kind is
        // listed are counted and returned.
        if (kinds is { Count: > 0 })
            query = query.Where(n => kinds.Contains(n.Kind));

        // The count runs on the filtered query before paging, so TotalCount covers the whole
        // filtered feed, not just this page.
        var totalCount = await query.CountAsync(cancellationToken);
        // Newest first: page 3 at size 20 skips 40 rows. IsRead is true only when a timestamp
        // exists and the notification is not newer than it, so an admin with none sees every item
        // unread.
        var items = await query
            .OrderByDescending(n => n.CreatedAt)
            .Skip((page - 1) * pageSize).Take(pageSize)
            .Select(n => new PlatformNotificationDto
            {
                Id = n.Id,
                Kind = n.Kind,
                Title = n.Title,
                Message = n.Message,
                RelatedEntityId = n.RelatedEntityId,
                IsRead = lastSeen != null && n.CreatedAt <= lastSeen,
                CreatedAt = n.CreatedAt
            })
            .ToListAsync(cancellationToken);

        return new PagedResult<PlatformNotificationDto> { Items = items, Page = page, PageSize = pageSize, TotalCount = totalCount };
    }

    public async Task<PlatformNotificationSummaryDto> GetSummaryAsync(Guid adminId, CancellationToken cancellationToken = default)
    {
        var lastSeen = await GetLastSeenAsync(adminId, cancellationToken);
        var query = db.PlatformNotifications.AsNoTracking();
        // With no timestamp the filter is left off, so every notification counts as unread, which
        // matches the IsRead rule in GetFeedAsync.
        if (lastSeen is { } seen)
            query = query.Where(n => n.CreatedAt > seen);

        return new PlatformNotificationSummaryDto
        {
            UnreadCount = await query.CountAsync(cancellationToken),
            LastSeenAt = lastSeen
        };
    }

    public async Task MarkAllReadAsync(Guid adminId, CancellationToken cancellationToken = default)
    {
        var admin = await db.PlatformAdmins.FirstOrDefaultAsync(a => a.Id == adminId, cancellationToken);
        // For an unknown admin nothing is saved and no error is raised.
        if (admin is null) return;

        // Everything created up to this moment becomes read: the feed's <= check and the summary's
        // > check both compare against this value.
        admin.LastSeenNotificationsAt = DateTimeOffset.UtcNow;
        await db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Returns null both when the admin doesn't exist and when they have never marked anything
    /// read; callers treat both cases as nothing seen.
    /// </summary>
    private Task<DateTimeOffset?> GetLastSeenAsync(Guid adminId, CancellationToken cancellationToken) =>
        db.PlatformAdmins.Where(a => a.Id == adminId).Select(a => a.LastSeenNotificationsAt).FirstOrDefaultAsync(cancellationToken);
}
