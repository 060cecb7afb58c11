/*
 * Passes a configured grace period to the file proxy service's expired-file deletion, logs how
 * many files were removed, and writes a health record for the run. A failure is logged and
 * recorded, then rethrown.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Application.Files;

namespace RennoRex.Jobs;

public class FileCleanupJob(
    IFileProxyService files,
    IApplicationDbContext db,
    IConfiguration configuration,
    ILogger<FileCleanupJob> logger)
{
    public async Task RunAsync(CancellationToken cancellationToken)
    {
        var grace = configuration.GetValue<int>("FileCleanup:GracePeriodDays", 3);
        // A negative setting falls back to three days, while zero is kept.
        var gracePeriod = TimeSpan.FromDays(grace < 0 ? 3 : grace);
        try
        {
            var deleted = await files.DeleteExpiredAsync(gracePeriod, cancellationToken);
            if (deleted > 0)
                logger.LogInformation("File cleanup job deleted {Count} expired file(s).", deleted);
            await WorkerHealthRecorder.RecordAsync(db, "FileCleanup", true, cancellationToken: cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "File cleanup job run failed.");
            await WorkerHealthRecorder.RecordAsync(db, "FileCleanup", false, ex.Message, cancellationToken);
            // Rethrowing after the failure record lets the caller also see the run fail.
            throw;
        }
    }
}
