using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Application.PushNotifications;
using EvvoRix.Push;

namespace RalleTo.Application.Activity;

/// <summary>
/// Resolves the device tokens for an activity's recipients (the school's
/// school.manage holders plus the specific student user when
/// AudienceUserId is set) and asks the push sender to deliver. Runs as a
/// background job enqueued off the request path.
/// </summary>
public class ActivityPushService(
    IApplicationDbContext db,
    IPushDeviceService pushDevices,
    IPushSender pushSender,
    ILogger<ActivityPushService> logger) : IActivityPushService
{
    public async Task PushAsync(Guid activityLogId, CancellationToken cancellationToken = default)
    {
        // No tracking: the row is only read to build the push.
        var log = await db.ActivityLogs.AsNoTracking()
            .FirstOrDefaultAsync(a => a.Id == activityLogId, cancellationToken);
        // The row can be gone by the time the job runs; skip rather than fail and retry.
        if (log is null)
        {
            logger.LogWarning(
                "ActivityPushService.PushAsync: activity log {ActivityLogId} not found, skipping.",
                activityLogId);
            return;
        }

        // Admins (school.manage grantees) always get the buzz; specific-user
        // activities (e.g. admin marks one student's payment paid) also reach
        // that student's registered devices.
        var adminTokens = await pushDevices.GetActiveTokensForSchoolAsync(
            log.SchoolId, "school.manage", cancellationToken);
        // Without AudienceUserId only school.manage holders receive the push.
        var audienceTokens = log.AudienceUserId is { } userId
            ? await pushDevices.GetActiveTokensForSchoolUserAsync(userId, cancellationToken)
            : Array.Empty<string>();
        // Union removes duplicates, so an admin who is also the audience user gets one push per
        // device.
        var tokens = adminTokens.Union(audienceTokens).ToList();

        logger.LogInformation(
            "ActivityPushService.PushAsync: activity {ActivityLogId} action {Action} school {SchoolId} audienceUserId {AudienceUserId} -> {AdminTokenCount} admin token(s), {AudienceTokenCount} audience token(s), {TotalTokenCount} total after dedupe.",
            log.Id, log.Action, log.SchoolId, log.AudienceUserId,
            adminTokens.Count, audienceTokens.Count, tokens.Count);

        // No registered devices: nothing to send or deactivate.
        if (tokens.Count == 0) return;

        var data = new Dictionary<string, string>
        {
            ["activityId"] = log.Id.ToString(),
            ["action"] = log.Action,
            ["summary"] = log.Summary,
            ["actorName"] = log.ActorName,
        };
        // Set only for single-user activities, so clients can tell which user it concerns.
        if (log.AudienceUserId is { } audienceUserId)
            data["audienceUserId"] = audienceUserId.ToString();

        var dead = await pushSender.SendAsync(tokens, "activity_log", data, cancellationToken);
        if (dead.Count > 0)
        {
            logger.LogInformation(
                "ActivityPushService.PushAsync: activity {ActivityLogId} deactivating {FailedCount} dead token(s).",
                log.Id, dead.Count);
        }
        // Tokens the sender reports as dead are deactivated so later fan-outs skip them.
        await pushDevices.DeactivateTokensAsync(dead, cancellationToken);
    }
}
