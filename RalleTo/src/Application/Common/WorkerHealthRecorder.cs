namespace RalleTo.Application.Common;

using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Entities;

/// <summary>
/// Upserts one WorkerRun row per cron worker: called at the end of every run, so
/// "did the worker run, and did it succeed?" is a single query.
/// </summary>
public static class WorkerHealthRecorder
{
    private const int MaxConcurrencyRetries = 3;

    /// <summary>
    /// First-ever record for a worker name inserts; a concurrent first insert (two runs
    /// observing "no row") fails on save, so retry as an update instead.
    /// </summary>
    public static async Task RecordAsync(
        IApplicationDbContext db,
        string workerName,
        bool succeeded,
        string? error = null,
        CancellationToken cancellationToken = default)
    {
        // LastError keeps at most 2000 characters.
        var truncatedError = error?.Length > 2000 ? error[..2000] : error;

        // The loop has no exit condition: it ends on a successful save, or when the exception
        // filter stops matching and the exception propagates.
        for (var attempt = 1; ; attempt++)
        {
            var run = await db.WorkerRuns.FirstOrDefaultAsync(w => w.WorkerName == workerName, cancellationToken);
            var isNew = run is null;

            run ??= new WorkerRun { WorkerName = workerName };
            run.LastRunAt = DateTimeOffset.UtcNow;
            run.LastRunSucceeded = succeeded;
            run.LastError = truncatedError;

            // Only a new row is added; an existing row is already tracked and saves as an update.
            if (isNew)
            {
                db.WorkerRuns.Add(run);
            }

            // Only a failed insert is retried, up to three attempts in all. Clearing the tracker
            // drops the failed insert so the next read finds the other caller's row. Update
            // failures and the last failed insert propagate.
            try
            {
                await db.SaveChangesAsync(cancellationToken);
                return;
            }
            catch (DbUpdateException) when (isNew && attempt < MaxConcurrencyRetries)
            {
                // Lost the insert race: retry as an update of the row the other caller created.
                db.ChangeTracker.Clear();
            }
        }
    }
}
