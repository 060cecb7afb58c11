using RalleTo.Application.Common;
using RalleTo.Application.SchoolDataExports;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace RennoRex.Jobs;

/// <summary>
/// The school-deletion protocol's nightly maintenance run. Unless the window is
/// bypassed, it only acts inside the 11:00 PM-3:00 AM UTC window: it generates
/// pending school data exports, then purges the data rows and stored files of
/// every school whose deletion request has been approved for purge. Each run
/// records a worker health snapshot.
/// </summary>
public class SchoolNightlyMaintenanceJob
{
    /// <summary>
    /// Caps each DeleteAsync call, for example 10 batches of 5,000 rows; a table with more rows is
    /// not fully cleared by one call.
    /// </summary>
    private const int MaxDeletesPerTable = 50000;

    private readonly IApplicationDbContext _db;
    private readonly ISchoolDataExportGenerationService _exportGenerator;
    private readonly IFileStorageService _fileStorage;
    private readonly IHostEnvironment _environment;
    private readonly ILogger<SchoolNightlyMaintenanceJob> _logger;

    public SchoolNightlyMaintenanceJob(
        IApplicationDbContext db,
        ISchoolDataExportGenerationService exportGenerator,
        IFileStorageService fileStorage,
        IHostEnvironment environment,
        ILogger<SchoolNightlyMaintenanceJob> logger)
    {
        _db = db;
        _exportGenerator = exportGenerator;
        _fileStorage = fileStorage;
        _environment = environment;
        _logger = logger;
    }

    /// <summary>
    /// Whether the current UTC hour falls inside the deletion protocol's
    /// 11:00 PM-3:00 AM maintenance window.
    /// </summary>
    private static bool WithinWindow()
    {
        var hour = DateTimeOffset.UtcNow.Hour;
        // The window crosses midnight, so it is an OR: hours 23, 0, 1 and 2 pass, and hour 3 does
        // not.
        return hour >= 23 || hour < 3;
    }

    public async Task RunAsync(bool bypassWindow, CancellationToken cancellationToken)
    {
        var exportsProcessed = 0;
        var purgesProcessed = 0;

        // Tracks every deletion request this run has handed to PurgeAsync, whatever
        // it ended as — a purge that fails leaves its request back in an eligible
        // state (approved_for_purge_at still set, status Failed), and without this
        // a run that repeatedly hits the same failure case loops forever on the
        // same row. Scoped to a single run on purpose — a failed row gets another
        // chance on the next run.
        var attemptedDeletionIds = new HashSet<Guid>();

        try
        {
            // Repeats until both queues are empty or the maintenance window closes —
            // each pass handles a single export or purge, so a backlog is cleared
            // within this run's window instead of waiting for the next one.
            while (bypassWindow || WithinWindow())
            {
                // Pending exports are handled before any purge, oldest first, so a school's export
                // is generated before its data can be purged.
                var exportId = await _db.SchoolDataExportRequests
                    .Where(e => e.Status == ExportRequestStatus.Queued)
                    .OrderBy(e => e.CreatedAt)
                    .Select(e => (Guid?)e.Id)
                    .FirstOrDefaultAsync(cancellationToken);
                if (exportId is not null)
                {
                    await _exportGenerator.GenerateAsync(exportId.Value, cancellationToken);
                    exportsProcessed++;
                    continue;
                }

                var purgeId = await _db.SchoolDeletionRequests
                    .Where(d => d.ApprovedForPurgeAt != null
                                && (d.Status == DeletionRequestStatus.Pending
                                    || d.Status == DeletionRequestStatus.Failed)
                                && !attemptedDeletionIds.Contains(d.Id))
                    .OrderBy(d => d.ApprovedForPurgeAt)
                    .Select(d => (Guid?)d.Id)
                    .FirstOrDefaultAsync(cancellationToken);
                // Once no export is pending and no untried purge remains, the loop ends, even when
                // the window is bypassed.
                if (purgeId is null)
                {
                    break;
                }

                attemptedDeletionIds.Add(purgeId.Value);
                await PurgeAsync(purgeId.Value, cancellationToken);
                purgesProcessed++;
            }

            _logger.LogInformation(
                "School nightly maintenance run processed {Exports} export(s) and {Purges} purge(s).",
                exportsProcessed, purgesProcessed);

            // Health is recorded as a success even when single purges failed, because PurgeAsync
            // catches its own errors; only errors in the loop itself record a failure.
            await WorkerHealthRecorder.RecordAsync(
                _db, "SchoolNightlyMaintenanceJob", succeeded: true, cancellationToken: cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "School nightly maintenance run failed.");
            await WorkerHealthRecorder.RecordAsync(
                _db, "SchoolNightlyMaintenanceJob", succeeded: false, error: ex.Message,
                cancellationToken: cancellationToken);
        }
    }

    private async Task PurgeAsync(Guid deletionRequestId, CancellationToken cancellationToken)
    {
        var deletion = await _db.SchoolDeletionRequests
            .FirstOrDefaultAsync(d => d.Id == deletionRequestId, cancellationToken);
        // The state is checked again because the row may have changed after the loop picked it.
        if (deletion is null
            || (deletion.Status != DeletionRequestStatus.Pending
                && deletion.Status != DeletionRequestStatus.Failed)
            || deletion.ApprovedForPurgeAt is null)
        {
            return;
        }

        // Purging is saved before any rows are deleted, so a crash mid-purge leaves the request in
        // Purging, which the selection query does not pick up again.
        deletion.Status = DeletionRequestStatus.Purging;
        // A retry of a Failed request keeps the first start time.
        deletion.PurgeStartedAt ??= DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        var schoolId = deletion.SchoolId;
        try
        {
            // Children are deleted before their parents, in an order that respects
            // the references between them.
            var schoolUserIds = await _db.SchoolUsers
                .Where(u => u.SchoolId == schoolId)
                .Select(u => u.Id)
                .ToListAsync(cancellationToken);
            // An empty id list skips the query, so no Contains over an empty set is sent.
            if (schoolUserIds.Count > 0)
            {
                // Only sessions of the "renvovex.desk" scheme owned by this school's users are
                // removed.
                await DeleteAsync(_db.AuthSessions
                    .Where(a => a.Scheme == "renvovex.desk" && schoolUserIds.Contains(a.UserId)),
                    cancellationToken);
            }

            await DeleteAsync(_db.StudentAssessments.Where(a => a.SchoolId == schoolId), cancellationToken);
            await DeleteAsync(_db.StudentRemarks.Where(r => r.SchoolId == schoolId), cancellationToken);
            await DeleteAsync(_db.AttendanceRecords.Where(a => a.SchoolId == schoolId), cancellationToken);
            await DeleteAsync(_db.AttendanceSubmissions.Where(a => a.SchoolId == schoolId), cancellationToken);

            var announcementIds = await _db.Announcements
                .Where(a => a.SchoolId == schoolId)
                .Select(a => a.Id)
                .ToListAsync(cancellationToken);
            if (announcementIds.Count > 0)
            {
                await DeleteAsync(
                    _db.AnnouncementReads.Where(r => announcementIds.Contains(r.AnnouncementId)),
                    cancellationToken);
            }
            // Announcement reads go first because they refer to announcements by id and carry no
            // school id of their own.
            await DeleteAsync(_db.Announcements.Where(a => a.SchoolId == schoolId), cancellationToken);

            // Payments, bills, visitor log entries and store orders refer to students (and bills to
            // enrolments) with Restrict, so they go before them.
            await DeleteAsync(_db.FeePayments.Where(p => p.SchoolId == schoolId), cancellationToken);
            await DeleteAsync(_db.StudentBills.Where(b => b.SchoolId == schoolId), cancellationToken);
            await DeleteAsync(_db.VisitorLogEntries.Where(e => e.SchoolId == schoolId), cancellationToken);
            await DeleteAsync(_db.InventoryOrders.Where(o => o.SchoolId == schoolId), cancellationToken);
            await DeleteAsync(_db.Enrollments.Where(e => e.SchoolId == schoolId), cancellationToken);
            await DeleteAsync(_db.Students.Where(s => s.SchoolId == schoolId), cancellationToken);
            await DeleteAsync(_db.Staff.Where(s => s.SchoolId == schoolId), cancellationToken);
            await DeleteAsync(_db.ClassSubjects.Where(c => c.SchoolId == schoolId), cancellationToken);
            await DeleteAsync(_db.ClassRooms.Where(c => c.SchoolId == schoolId), cancellationToken);
            await DeleteAsync(_db.Subjects.Where(s => s.SchoolId == schoolId), cancellationToken);
            await DeleteAsync(_db.SchoolDataExportRequests.Where(e => e.SchoolId == schoolId), cancellationToken);
            // School users are deleted last, after every table above that may refer to them.
            await DeleteAsync(_db.SchoolUsers.Where(u => u.SchoolId == schoolId), cancellationToken);

            // Removes every stored file under the school's own prefix.
            await _fileStorage.DeleteByPrefixAsync(
                $"Renvovex/{_environment.EnvironmentName}/schools/{schoolId}/", cancellationToken);

            deletion.Status = DeletionRequestStatus.Purged;
            deletion.PurgedAt = DateTimeOffset.UtcNow;
            deletion.FailureReason = null;
            await _db.SaveChangesAsync(cancellationToken);

            _logger.LogInformation(
                "Purged school {SchoolId} (deletion request {RequestId}).",
                schoolId, deletionRequestId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "Purging school {SchoolId} (deletion request {RequestId}) failed.",
                schoolId, deletionRequestId);
            // The same context saves this, so pending tracked changes are saved as well;
            // cancellation during the purge also lands here.
            deletion.Status = DeletionRequestStatus.Failed;
            deletion.FailureReason = ex.Message;
            await _db.SaveChangesAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Deletes rows matching a query in bounded 5,000-row batches until none
    /// remain or MaxDeletesPerTable rows have been removed, so a school with a
    /// very large table cannot time out a single DELETE. Returns the total number
    /// of rows this call removed across all batches.
    /// </summary>
    private static async Task<int> DeleteAsync<T>(IQueryable<T> query, CancellationToken cancellationToken)
        where T : class
    {
        var total = 0;
        while (total < MaxDeletesPerTable)
        {
            // Each batch deletes at most 5,000 rows; the loop stops when a batch deletes none or
            // the cap is reached, and total can rise to 5,000 above the cap only if a batch ran
            // while total was just under it.
            var deleted = await query.Take(5000).ExecuteDeleteAsync(cancellationToken);
            total += deleted;
            if (deleted == 0)
            {
                break;
            }
        }

        // Rows left at the cap leave the school only partly purged, so the purge is failed and
        // retried on a later run.
        if (total >= MaxDeletesPerTable && await query.AnyAsync(cancellationToken))
        {
            throw new InvalidOperationException(
                $"Rows remain after deleting {total} rows, the per-table limit for one run.");
        }

        return total;
    }
}
