using RalleTo.Application.Assess;

namespace RennoRex.Jobs;

/// <summary>
/// The invoice worker round: sends the due payment reminders on unpaid sitting invoices.
/// </summary>
public class AssessInvoiceJob
{
    private readonly IAssessInvoiceService _invoices;
    private readonly ILogger<AssessInvoiceJob> _logger;

    public AssessInvoiceJob(IAssessInvoiceService invoices, ILogger<AssessInvoiceJob> logger)
    {
        _invoices = invoices;
        _logger = logger;
    }

    /// <summary>
    /// There is no catch here, so a failure from the service propagates to the caller.
    /// </summary>
    public async Task RunAsync(CancellationToken cancellationToken = default)
    {
        // Only a nonzero count is logged, which keeps idle runs out of the log.
        var sent = await _invoices.SendDueRemindersAsync(cancellationToken);
        if (sent > 0) _logger.LogInformation("Assess invoices: sent {Sent} payment reminder(s).", sent);
    }
}
