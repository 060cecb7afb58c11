using RalleTo.Application.Assess;

namespace RennoRex.Jobs;

/// <summary>
/// Checks the status of assessment deposits that have not yet confirmed, confirms pending
/// transfers, and lapses the payments that never will.
/// </summary>
public class AssessPaymentJob
{
    private readonly IAssessPaymentService _payments;
    private readonly ILogger<AssessPaymentJob> _logger;

    public AssessPaymentJob(IAssessPaymentService payments, ILogger<AssessPaymentJob> logger)
    {
        _payments = payments;
        _logger = logger;
    }

    public async Task RunAsync(CancellationToken cancellationToken = default)
    {
        // The count returned here covers deposits found confirmed on this pass and is only logged
        // when nonzero.
        var confirmed = await _payments.CheckPendingAsync(cancellationToken);
        if (confirmed > 0) _logger.LogInformation("Confirmed {Count} assess payment(s) the webhook had not.", confirmed);

        // Transfers: confirm any money that landed.
        await _payments.CheckTransfersAsync(cancellationToken);
        // Runs after both checks, so money confirmed on this pass is settled before anything is
        // lapsed.
        await _payments.ExpireAsync(cancellationToken);
    }
}
