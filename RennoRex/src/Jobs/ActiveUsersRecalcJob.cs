/*
 * Runs one pass that gets the current active-user count from the presence tracker, stores it as a
 * sample and broadcasts it, then writes a success health record under "ActiveUsersRecalc". If any
 * of those steps throws, it logs the error, writes a failed health record with the exception
 * message, and rethrows so the caller still sees the failure.
 */
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;

namespace RennoRex.Jobs;

/// <summary>
/// Recounts active users, records a sample of the count and broadcasts it, then records the worker's
/// health for this run.
/// </summary>
public class ActiveUsersRecalcJob
{
    private readonly IApplicationDbContext _db;
    private readonly IPresenceTracker _presence;
    private readonly INotificationBroadcaster _broadcaster;
    private readonly ILogger<ActiveUsersRecalcJob> _logger;

    public ActiveUsersRecalcJob(
        IApplicationDbContext db,
        IPresenceTracker presence,
        INotificationBroadcaster broadcaster,
        ILogger<ActiveUsersRecalcJob> logger)
    {
        _db = db;
        _presence = presence;
        _broadcaster = broadcaster;
        _logger = logger;
    }

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        try
        {
            var count = await _presence.CountAsync(cancellationToken);
            await _presence.RecordSampleAsync(count, cancellationToken);
            await _broadcaster.NotifyActiveUsersAsync(count, cancellationToken);

            // Success is recorded only after the sample and the broadcast have both finished, so a
            // failed broadcast is never reported as healthy.
            await WorkerHealthRecorder.RecordAsync(_db, "ActiveUsersRecalc", true, null, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Active users recalc job run failed.");
            await WorkerHealthRecorder.RecordAsync(_db, "ActiveUsersRecalc", false, ex.Message, cancellationToken);
            throw;
        }
    }
}
