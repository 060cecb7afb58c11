/*
 * Polls the transfer provider for withdrawals stuck in Processing and finalizes each one whose
 * transfer has resolved or has waited past 48 hours, returning how many were finalized.
 */
using Microsoft.EntityFrameworkCore;
using EvvoRix.Payments;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
namespace RalleTo.Application.Assess;
public partial class AssessPaymentService : IAssessPaymentService
{
    public async Task<int> CheckTransfersAsync(CancellationToken cancellationToken = default)
    {
        // Withdrawals reviewed within the last three minutes are skipped.
        var cutoff = DateTimeOffset.UtcNow.AddMinutes(-3);
        var abandon = DateTimeOffset.UtcNow.AddHours(-48);

        // The projection reads only the reference and review time, and at most 50 rows are taken
        // per call, in no set order.
        var candidates = await _db.AssessWithdrawals.AsNoTracking()
            .Where(w => w.Status == AssessWithdrawalStatus.Processing
                && w.TransferReference != null
                && w.ReviewedAt != null && w.ReviewedAt < cutoff)
            .Select(w => new { w.TransferReference, w.ReviewedAt })
            .Take(50)
            .ToListAsync(cancellationToken);

        var checkedCount = 0;

        foreach (var candidate in candidates)
        {
            var result = await _transfers.VerifyTransferAsync(candidate.TransferReference!, cancellationToken);

            // Unresolved transfers inside the 48-hour window are left untouched and uncounted, so
            // a later call checks them again.
            if (result.Resolved)
            {
                await FinalizeTransferAsync(candidate.TransferReference!, result.Success, result.FailureReason, cancellationToken);
                checkedCount++;
            }
            // An unresolved withdrawal reviewed more than 48 hours ago is failed, so a transfer
            // that never resolves cannot stay Processing forever.
            else if (candidate.ReviewedAt.HasValue && candidate.ReviewedAt.Value < abandon)
            {
                await FinalizeTransferAsync(candidate.TransferReference!, false, "No confirmation received from Paystack.", cancellationToken);
                checkedCount++;
            }
        }

        // Counts only finalized withdrawals, not every candidate queried.
        return checkedCount;
    }
}
