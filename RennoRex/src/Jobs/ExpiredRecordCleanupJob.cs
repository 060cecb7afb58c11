using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RennoRex.Jobs;

/// <summary>
/// Deletes expired auth and request rows in capped batches. Every failure is swallowed after being
/// logged and recorded as worker health, so a run never throws.
/// </summary>
public class ExpiredRecordCleanupJob
{
    // Short grace window so in-flight refresh rotation and pending-OTP verification
    // never race the delete of a row the user is actively completing a flow against.
    private static readonly TimeSpan Grace = TimeSpan.FromDays(7);

    // A push device not seen for this long is presumed a dead install/handset. Generous
    // so an app user who simply doesn't open the app for months isn't silently
    // locked out of notifications.
    private static readonly TimeSpan StalePushDeviceThreshold = TimeSpan.FromDays(90);
    /// <summary>
    /// Caps each table per run; at 5000 rows a batch this allows at most ten batches, and any
    /// backlog beyond that waits for the next run.
    /// </summary>
    private const int MaxDeletesPerTable = 50000;

    // How long a finished data export request is kept before its row is deleted.
    private static readonly TimeSpan ExportRequestRetention = TimeSpan.FromDays(30);

    private readonly IApplicationDbContext _db;
    private readonly ILogger<ExpiredRecordCleanupJob> _logger;

    public ExpiredRecordCleanupJob(IApplicationDbContext db, ILogger<ExpiredRecordCleanupJob> logger)
    {
        _db = db;
        _logger = logger;
    }

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        try
        {
            // One cutoff is shared by every grace-window table, so a single run applies the same
            // instant to each of them.
            var cutoff = DateTimeOffset.UtcNow - Grace;

            var sessions = await DeleteAsync(
                _db.AuthSessions.Where(s => (s.RefreshExpiresAt ?? s.ExpiresAt) < cutoff),
                cancellationToken);

            var otps = await DeleteAsync(
                _db.ParentOtpRequests.Where(o => o.ExpiresAt < cutoff),
                cancellationToken);

            var resets = await DeleteAsync(
                _db.PasswordResetRequests.Where(r => r.ExpiresAt < cutoff),
                cancellationToken);

            var claims = await DeleteAsync(
                _db.ParentClaimRequests.Where(c => c.ExpiresAt < cutoff),
                cancellationToken);

            var onboarding = await DeleteAsync(
                _db.SchoolOnboardingRequests.Where(r => r.ExpiresAt < cutoff),
                cancellationToken);

            // Measured from the last sighting rather than an expiry, so a device seen 89 days ago
            // is kept.
            var staleDeviceCutoff = DateTimeOffset.UtcNow - StalePushDeviceThreshold;
            var pushDevices = await DeleteAsync(
                _db.PushDevices.Where(d => d.LastSeenAt < staleDeviceCutoff),
                cancellationToken);

            var deletionCodes = await DeleteAsync(
                _db.SchoolDeletionCodeRequests.Where(c => c.ExpiresAt < cutoff),
                cancellationToken);

            var emailChanges = await DeleteAsync(
                _db.PendingSchoolUserEmailChanges.Where(r => r.ExpiresAt < cutoff),
                cancellationToken);

            // Finished exports are removed only after ExportRequestRetention, not the 7-day grace
            // the rows above use.
            var exportRequestCutoff = DateTimeOffset.UtcNow - ExportRequestRetention;
            var exportRequests = await DeleteAsync(
                _db.SchoolDataExportRequests.Where(e =>
                    (e.Status == ExportRequestStatus.Ready || e.Status == ExportRequestStatus.Failed)
                    && e.CreatedAt < exportRequestCutoff),
                cancellationToken);

            _logger.LogInformation(
                "Expired-record cleanup removed {Sessions} auth sessions, {Otps} OTP requests, {Resets} password resets, {Claims} claim requests, {Onboarding} onboarding requests, {PushDevices} stale push devices, {DeletionCodes} school deletion confirmation codes, {EmailChanges} pending email changes, {ExportRequests} finished data export requests.",
                sessions, otps, resets, claims, onboarding, pushDevices, deletionCodes, emailChanges, exportRequests);

            await WorkerHealthRecorder.RecordAsync(_db, nameof(ExpiredRecordCleanupJob), true, null, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Expired-record cleanup failed.");
            // The exception is not rethrown, so a failed run shows up only in the log and the
            // health record.
            await WorkerHealthRecorder.RecordAsync(_db, nameof(ExpiredRecordCleanupJob), false, ex.Message, cancellationToken);
        }
    }

    /// <summary>
    /// Repeats bounded deletes until a batch removes nothing or the per-table cap is reached.
    /// </summary>
    private static async Task<int> DeleteAsync<T>(IQueryable<T> expired, CancellationToken cancellationToken) where T : class
    {
        var total = 0;
        // The cap is checked before each batch, so a total of 49,000 still allows one more batch
        // and ends at 54,000 if rows remain.
        while (total < MaxDeletesPerTable)
        {
            // Each pass re-runs the same filter, so rows already deleted drop out and no paging
            // offset is needed.
            var deleted = await expired.Take(5000).ExecuteDeleteAsync(cancellationToken);
            total += deleted;
            if (deleted == 0) break;
        }

        return total;
    }
}
