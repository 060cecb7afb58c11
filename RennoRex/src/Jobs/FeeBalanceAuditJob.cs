/*
 * Walks the student bills in pages of 1000 ordered by Id, recomputes each bill's paid and due
 * amounts from its fee payments, and stores a FeeProblem for any bill whose stored figures
 * disagree. Each page runs three queries (bills, summed payments per bill, existing unresolved
 * problems) and saves its new problem rows before the next page is read. After the last page a
 * success health record is written. Any exception is logged and recorded as a failed run with its
 * message, and is not rethrown.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RennoRex.Jobs;

public class FeeBalanceAuditJob(IApplicationDbContext db, ILogger<FeeBalanceAuditJob> logger)
{
    private const int BatchSize = 1000;

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Keyset paging: each page asks for Ids above the last one seen, so the Where
            // comparison and the OrderBy must stay on the same key or rows could be skipped or
            // repeated.
            var lastId = Guid.Empty;
            while (true)
            {
                var bills = await db.StudentBills.AsNoTracking()
                    .Where(b => b.Id.CompareTo(lastId) > 0)
                    .OrderBy(b => b.Id)
                    .Take(BatchSize)
                    .Select(b => new { b.Id, b.SchoolId, b.OriginalAmount, b.ExclusionAmount, b.AmountPaid, b.AmountDue })
                    .ToListAsync(cancellationToken);
                // A short final page still costs one more query, because the loop only stops on an
                // empty page.
                if (bills.Count == 0) break;
                lastId = bills[^1].Id;

                var billIds = bills.Select(b => b.Id).ToList();
                var paymentTotals = await db.FeePayments.AsNoTracking()
                    .Where(p => billIds.Contains(p.StudentBillId))
                    .GroupBy(p => p.StudentBillId)
                    .Select(g => new { BillId = g.Key, Total = g.Sum(x => x.AmountPaid) })
                    .ToDictionaryAsync(x => x.BillId, x => x.Total, cancellationToken);

                var problems = new List<FeeProblem>();
                foreach (var b in bills)
                {
                    // A bill with no payments has no dictionary entry and counts as paid zero.
                    var paid = paymentTotals.TryGetValue(b.Id, out var p) ? p : 0;
                    // Due is clamped at zero twice. Original 100, exclusion 30, paid 50 gives 70
                    // then 20. With exclusion 120 it becomes 0, then minus 50 is clamped to 0
                    // again.
                    var due = b.OriginalAmount - b.ExclusionAmount;
                    if (due < 0) due = 0;
                    due -= paid;
                    if (due < 0) due = 0;
                    // When both figures differ, Details only reports the due mismatch.
                    if (due != b.AmountDue || paid != b.AmountPaid)
                    {
                        problems.Add(new FeeProblem
                        {
                            SchoolId = b.SchoolId,
                            StudentBillId = b.Id,
                            OriginalAmount = b.OriginalAmount,
                            ExclusionAmount = b.ExclusionAmount,
                            SumPayments = paid,
                            AmountDue = due,
                            Details = due != b.AmountDue
                                ? $"Computed due {due} differs from stored {b.AmountDue}."
                                : $"Computed paid {paid} differs from stored {b.AmountPaid}.",
                        });
                    }
                }

                // Insert problem rows, idempotent per bill: bills that already have
                // an unresolved problem row are skipped.
                if (problems.Count > 0)
                {
                    var mismatchedBillIds = problems.Select(p => p.StudentBillId).ToList();
                    // Only unresolved rows block a new insert, so a bill whose earlier problem was
                    // resolved gets a fresh row if it is still wrong.
                    var seen = await db.FeeProblems.AsNoTracking()
                        .Where(p => mismatchedBillIds.Contains(p.StudentBillId) && p.ResolvedAt == null)
                        .Select(p => p.StudentBillId)
                        .ToListAsync(cancellationToken);
                    var seenSet = seen.ToHashSet();
                    var toInsert = problems.Where(p => !seenSet.Contains(p.StudentBillId)).ToList();
                    if (toInsert.Count > 0)
                    {
                        db.FeeProblems.AddRange(toInsert);
                        await db.SaveChangesAsync(cancellationToken);
                    }
                }
            }

            await WorkerHealthRecorder.RecordAsync(db, "FeeBalanceAuditJob", true, cancellationToken: cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Fee balance audit failed");
            await WorkerHealthRecorder.RecordAsync(db, "FeeBalanceAuditJob", false, ex.Message, cancellationToken);
        }
    }
}
