/*
 * Stores a platform notification, then calls the broadcaster. A dedupeKey makes the call at most
 * once per key: an existing row or a failed save ends the call quietly, with no broadcast.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.PlatformNotifications;

public class PlatformNotifier : IPlatformNotifier
{
    private readonly IApplicationDbContext _db;
    private readonly INotificationBroadcaster _broadcaster;

    public PlatformNotifier(IApplicationDbContext db, INotificationBroadcaster broadcaster)
    {
        _db = db;
        _broadcaster = broadcaster;
    }

    public async Task NotifyAsync(
        string kind,
        string title,
        string message,
        Guid? relatedEntityId = null,
        string? dedupeKey = null,
        CancellationToken cancellationToken = default)
    {
        // Looks for an earlier row with the same key; without a key, every call inserts a new row.
        if (dedupeKey != null)
        {
            var exists = await _db.PlatformNotifications
                .AnyAsync(n => n.DedupeKey == dedupeKey, cancellationToken);
            if (exists) return;
        }

        var notification = new PlatformNotification
        {
            Kind = kind,
            Title = title,
            Message = message,
            RelatedEntityId = relatedEntityId,
            DedupeKey = dedupeKey
        };
        _db.PlatformNotifications.Add(notification);

        try
        {
            await _db.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateException) when (dedupeKey != null)
        {
            // Stop tracking the unsaved row so later saves on this context are not affected.
            _db.PlatformNotifications.Remove(notification);
            return;
        }

        // Reached only after a successful save, so a skipped or failed duplicate never broadcasts.
        // Without a dedupeKey, a save failure propagates to the caller before this point.
        await _broadcaster.NotifyPlatformAsync(cancellationToken);
    }
}
