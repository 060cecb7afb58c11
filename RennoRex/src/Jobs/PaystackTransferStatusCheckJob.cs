using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Application.Payments;
using EvvoRix.Payments;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RennoRex.Jobs;

/// <summary>
/// Re-reads reseller transfers stuck in <c>Pending</c> from Paystack and
/// finalizes each line once Paystack reports a resolution. Lines that stay
/// unresolved past the give-up window are finalized as failed.
/// </summary>
public class PaystackTransferStatusCheckJob
{
    /// <summary>Only re-check a transfer once it has been Pending this long (so an in-flight one isn't raced).</summary>
    private static readonly TimeSpan StaleAfter = TimeSpan.FromMinutes(5);

    /// <summary>Past this point with no resolution, the line is finalized as failed.</summary>
    private static readonly TimeSpan GiveUpAfter = TimeSpan.FromHours(48);

    private readonly IApplicationDbContext _db;
    private readonly IPaystackTransferService _paystackTransfers;
    private readonly ISchoolTransferService _transfers;
    private readonly ILogger<PaystackTransferStatusCheckJob> _logger;

    public PaystackTransferStatusCheckJob(
        IApplicationDbContext db,
        IPaystackTransferService paystackTransfers,
        ISchoolTransferService transfers,
        ILogger<PaystackTransferStatusCheckJob> logger)
    {
        _db = db;
        _paystackTransfers = paystackTransfers;
        _transfers = transfers;
        _logger = logger;
    }

    /// <summary>
    /// Any failure while checking one line is logged and skipped, so the run still records success
    /// even if every line throws. Cancellation thrown inside the loop is caught the same way.
    /// </summary>
    public async Task RunAsync(CancellationToken cancellationToken)
    {
        var now = DateTimeOffset.UtcNow;
        var staleCutoff = now - StaleAfter;
        var giveUpCutoff = now - GiveUpAfter;

        // Only lines that were sent to Paystack qualify: they need a transfer code and an executed
        // request. The query reads just the reference and execution time, so nothing is tracked or
        // held across the loop.
        var stuck = await _db.SchoolTransferRequestLines
            .Where(l => l.Status == SchoolTransferLineStatus.Pending
                        && l.PaystackTransferCode != null
                        && l.SchoolTransferRequest.ExecutedAt != null
                        && l.SchoolTransferRequest.ExecutedAt <= staleCutoff)
            .Select(l => new { l.PaystackReference, ExecutedAt = l.SchoolTransferRequest.ExecutedAt!.Value })
            .ToListAsync(cancellationToken);

        // An empty batch still records a successful run, so the job appears healthy while nothing
        // is pending.
        if (stuck.Count == 0)
        {
            await WorkerHealthRecorder.RecordAsync(_db, "PaystackTransferStatusCheckJob", succeeded: true, cancellationToken: cancellationToken);
            return;
        }

        foreach (var item in stuck)
        {
            try
            {
                var verified = await _paystackTransfers.VerifyTransferAsync(item.PaystackReference, cancellationToken);
                // An unresolved line stays Pending and is picked up again next run. For example, a
                // line executed 10 hours ago is re-verified on every run until it resolves or
                // reaches 48 hours.
                if (!verified.Resolved)
                {
                    // The line is older than the give-up window without a resolution,
                    // so finalize it as failed.
                    if (item.ExecutedAt <= giveUpCutoff)
                    {
                        await _transfers.FinalizeTransferLineAsync(
                            item.PaystackReference, false, "No confirmation received from Paystack.", cancellationToken);
                    }
                    continue; // still in flight — check again next run
                }

                await _transfers.FinalizeTransferLineAsync(
                    item.PaystackReference, verified.Success, verified.FailureReason, cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "PaystackTransferStatusCheckJob failed checking reference {Reference}", item.PaystackReference);
            }
        }

        await WorkerHealthRecorder.RecordAsync(_db, "PaystackTransferStatusCheckJob", succeeded: true, cancellationToken: cancellationToken);
    }
}
