using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using Hangfire;

namespace RalleTo.Application.Activity;

/// <summary>
/// Writer used by handlers throughout RalleTo. Always commits the
/// activity row first (it's the source of truth); the streaming push and device
/// fan-out only ever happen after the save succeeds.
/// </summary>
public class ActivityLogger(
    IApplicationDbContext db,
    INotificationBroadcaster broadcaster,
    IBackgroundJobClient backgroundJobs) : IActivityLogger
{
    /// <summary>
    /// Records one activity for the school, signals connected clients, then queues a device push
    /// unless the action is exempt.
    /// </summary>
    public async Task LogAsync(
        Guid schoolId,
        string actorEmail,
        string action,
        string summary,
        Guid? audienceUserId = null,
        CancellationToken cancellationToken = default)
    {
        // The actor may not be a user of this school; then the row keeps no actor id and the email
        // stands in as the name.
        var actor = await db.SchoolUsers
            .Where(u => u.SchoolId == schoolId && u.Email == actorEmail)
            .Select(u => new { u.Id, u.Name })
            .FirstOrDefaultAsync(cancellationToken);

        var log = new ActivityLog
        {
            SchoolId = schoolId,
            ActorUserId = actor?.Id,
            ActorName = actor?.Name ?? actorEmail,
            Action = action,
            Summary = summary,
            AudienceUserId = audienceUserId,
        };
        db.ActivityLogs.Add(log);
        // Saving first gives the log its Id for the push job and ensures clients refetch a row
        // that exists.
        await db.SaveChangesAsync(cancellationToken);

        // Runs after the save, so a broadcast failure surfaces but leaves the row committed and
        // the push unqueued.
        await broadcaster.NotifySchoolAsync(schoolId, cancellationToken);

        // Fire-and-forget push fan-out so handler latency doesn't depend on
        // the push sender or device-token queries. The activity also lives in
        // the in-app feed.
        if (!NonPushableActions.Contains(action))
        {
            // The job gets only the log Id and reloads the row, so the queued payload stays small.
            backgroundJobs.Enqueue<IActivityPushService>(
                job => job.PushAsync(log.Id, CancellationToken.None));
        }
    }

    /// <summary>
    /// Activities that should not produce a device-push notification. Sign-ins
    /// don't need a buzz - the user just signed in. They're still logged for
    /// the in-app feed.
    /// </summary>
    private static readonly HashSet<string> NonPushableActions = ["auth.login"];
}
