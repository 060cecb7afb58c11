namespace RalleTo.Application.PlatformJobs;

/// <summary>
/// Surfaces the platform's background jobs in the admin UI. The list comes
/// from <c>RecurringJobCatalog</c>; "next run" is the one runtime fact kept
/// outside that catalog, read from Hangfire's recurring-job registry. Run
/// triggers a one-off execution via the same registry entry, so it can't
/// drift from how the job normally runs.
/// </summary>
public interface IPlatformJobsService
{
    /// <summary>One entry per catalogued recurring job.</summary>
    Task<List<PlatformJobDto>> GetAllAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Triggers immediate, one-off execution of the named jobs. Unknown ids are
    /// reported as skipped rather than falling back to Hangfire's own unknown-id
    /// exception.
    /// </summary>
    RunPlatformJobsResultDto Run(IEnumerable<string> jobIds);
}
