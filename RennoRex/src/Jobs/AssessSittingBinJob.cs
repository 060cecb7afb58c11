using RalleTo.Application.Assess;

namespace RennoRex.Jobs;

/// <summary>
/// Purges the sittings in the recycle bin that are due for removal.
/// </summary>
public class AssessSittingBinJob
{
    private readonly IAssessSittingService _sittings;
    private readonly ILogger<AssessSittingBinJob> _logger;

    public AssessSittingBinJob(IAssessSittingService sittings, ILogger<AssessSittingBinJob> logger)
    {
        _sittings = sittings;
        _logger = logger;
    }

    /// <summary>
    /// Exceptions are not caught here and reach the caller unchanged.
    /// </summary>
    public async Task RunAsync(CancellationToken cancellationToken = default)
    {
        // Nothing is logged when the bin holds no sittings due for removal.
        var purged = await _sittings.PurgeExpiredAsync(cancellationToken);
        if (purged > 0) _logger.LogInformation("Purged {Count} assess sitting(s) from the recycle bin.", purged);
    }
}
