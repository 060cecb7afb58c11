using Microsoft.EntityFrameworkCore;
using EvvoRix.Payments;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
namespace RalleTo.Application.Assess;
public partial class AssessPaymentService : IAssessPaymentService
{
    /// <summary>
    /// Closes old or provider-confirmed Processing withdrawals and returns how many were finalized.
    /// </summary>
    public async Task<int> ReconcileProcessingTransfersAsync(CancellationToken cancellationToken = default)
    {
        // The 3-minute grace period leaves freshly reviewed transfers alone until the provider has
        // had time to settle them.
        var cutoff = DateTimeOffset.UtcNow.AddMinutes(-3);
        var abandon = DateTimeOffset.UtcNow.AddHours(-48);

        // At most 50 candidates are read per pass; the rest wait for a later run. Reading without
        // tracking is enough because FinalizeTransferAsync is given only the reference.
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
            // Withdrawals reviewed more than 48 hours ago are failed without asking the provider,
            // so a transfer that never resolves cannot stay Processing forever.
            if (candidate.ReviewedAt.HasValue && candidate.ReviewedAt.Value < abandon)
            {
                await FinalizeTransferAsync(candidate.TransferReference!, false, "No confirmation received from Paystack.", cancellationToken);
                checkedCount++;
                continue;
            }

            var result = await _transfers.VerifyTransferAsync(candidate.TransferReference!, cancellationToken);

            // Unresolved results are skipped and not counted, so the withdrawal stays Processing
            // and is checked again on the next pass.
            if (result.Resolved)
            {
                await FinalizeTransferAsync(candidate.TransferReference!, result.Success, result.FailureReason, cancellationToken);
                checkedCount++;
            }
        }

        // Counts finalized withdrawals, both abandoned and verified, not every candidate that was
        // examined.
        return checkedCount;
    }

    /// <summary>
    /// Lists the 50 most recently requested withdrawals, newest first, with the stored status
    /// beside its provider-style form.
    /// </summary>
    public async Task<IReadOnlyList<AssessPaymentCheckDto>> GetPaymentChecksAsync(CancellationToken cancellationToken = default)
    {
        var recent = await _db.AssessWithdrawals.AsNoTracking()
            .OrderByDescending(w => w.RequestedAt)
            .Take(50)
            .Select(w => new
            {
                w.Id,
                w.AssessorId,
                w.AccountName,
                w.BankCode,
                w.AccountNumber,
                w.TransferReference,
                w.AmountPesewas,
                w.ProviderReference,
                w.Status,
                w.RejectionReason,
                w.RequestedAt,
                w.LocationTransferred
            })
            .ToListAsync(cancellationToken);

        var assessorIds = recent.Select(r => r.AssessorId).Distinct().ToArray();
        // Skips the name query when there are no rows. An assessor with no matching record gets an
        // empty name below.
        var names = assessorIds.Length == 0
            ? new Dictionary<Guid, string>()
            : await _db.Assessors.AsNoTracking()
                .Where(a => assessorIds.Contains(a.Id))
                .Select(a => new { a.Id, a.FullName })
                .ToDictionaryAsync(a => a.Id, a => a.FullName, cancellationToken);

        var results = new List<AssessPaymentCheckDto>(recent.Count);

        foreach (var row in recent)
        {
            // Builds a provider-style result from stored fields only, with no provider call. Paid
            // maps to Success, Rejected to Failed, and every other status to Pending.
            var transfer = new PaystackTransferResult
            {
                RecipientCode = string.Empty,
                TransferCode = row.ProviderReference ?? string.Empty,
                Reference = row.TransferReference,
                Status = row.Status switch
                {
                    AssessPaymentStatus.Paid => PaystackTransferStatus.Success,
                    AssessPaymentStatus.Rejected => PaystackTransferStatus.Failed,
                    _ => PaystackTransferStatus.Pending
                },
                FailureReason = row.RejectionReason
            };

            results.Add(new AssessPaymentCheckDto
            {
                WithdrawalId = row.Id,
                AssessorId = row.AssessorId,
                AssessorName = names.TryGetValue(row.AssessorId, out var n) ? n : string.Empty,
                AccountName = row.AccountName,
                BankCode = row.BankCode,
                AccountNumber = row.AccountNumber,
                TransferReference = row.TransferReference,
                AmountPesewas = row.AmountPesewas,
                TransferCode = row.ProviderReference ?? string.Empty,
                RawStatus = row.Status.ToString().ToLowerInvariant(),
                NormalizedStatus = transfer.Status.ToString().ToLowerInvariant(),
                FailureReason = row.RejectionReason,
                RequestedAt = row.RequestedAt,
                RawPayload = string.Empty,
                LocationTransferred = row.LocationTransferred
            });
        }

        return results;
    }
}
