/*
 * Lists the catalogued jobs with their last recorded run, and triggers chosen jobs on demand.
 * GetAllAsync joins PlatformJobsCatalog to WorkerRuns rows by WorkerName. Run checks each id
 * against the catalog and hands known ones to Hangfire.
 */
using Hangfire;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;

namespace RalleTo.Application.PlatformJobs;

public class PlatformJobsService : IPlatformJobsService
{
    private readonly IApplicationDbContext _db;
    private readonly IRecurringJobManager _recurringJobs;

    public PlatformJobsService(IApplicationDbContext db, IRecurringJobManager recurringJobs)
    {
        _db = db;
        _recurringJobs = recurringJobs;
    }

    public async Task<List<PlatformJobDto>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        // Null WorkerNames are dropped so the query's Contains list holds only real keys.
        var workerNames = PlatformJobsCatalog.All
            .Where(j => j.WorkerName != null)
            .Select(j => j.WorkerName!)
            .ToList();

        // Fetches all matching rows in one query; ToDictionaryAsync throws if two WorkerRuns rows
        // share a WorkerName.
        var runsByWorkerName = await _db.WorkerRuns
            .Where(w => workerNames.Contains(w.WorkerName))
            .ToDictionaryAsync(w => w.WorkerName, cancellationToken);

        return PlatformJobsCatalog.All
            .Select(job =>
            {
                // A job with no WorkerName or no stored row gets a null run, which leaves all
                // three last-run fields null.
                var run = job.WorkerName != null && runsByWorkerName.TryGetValue(job.WorkerName, out var r) ? r : null;
                return new PlatformJobDto
                {
                    Id = job.Id,
                    Name = job.Name,
                    Description = job.Description,
                    LastRunAt = run?.LastRunAt,
                    LastRunSucceeded = run?.LastRunSucceeded,
                    LastError = run?.LastError,
                };
            })
            .ToList();
    }

    public RunPlatformJobsResultDto Run(IEnumerable<string> jobIds)
    {
        var started = new List<string>();
        var unknown = new List<string>();

        // Distinct makes a repeated id trigger once. For example, ["file-cleanup", "file-cleanup",
        // "x"] gives Started ["file-cleanup"] and Unknown ["x"].
        foreach (var id in jobIds.Distinct())
        {
            if (!PlatformJobsCatalog.IsKnownId(id))
            {
                unknown.Add(id);
                continue;
            }

            // Asks Hangfire to run the recurring job with this key now; the call returns without
            // waiting for the job.
            _recurringJobs.Trigger(id);
            started.Add(id);
        }

        return new RunPlatformJobsResultDto
        {
            Started = started,
            Unknown = unknown,
        };
    }
}
