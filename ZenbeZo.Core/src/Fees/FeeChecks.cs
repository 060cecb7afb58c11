/*
 * Audits every student bill against the recorded fee payments and returns a list of findings.
 * Bills are loaded with their student's name, and payments are summed and counted per bill in the
 * database. Each bill's stored paid amount, amount due and status are then checked against values
 * worked out again from those figures. Payments whose bill is no longer in the bill list are
 * reported together in one finding. Problems come before warnings in the result.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Enums;
using ZenbeZo.Core.Data;

namespace ZenbeZo.Core.Fees;

public static class FeeChecks
{
    public const string Warning = "warning";
    public const string Problem = "problem";

    /// <summary>
    /// Amounts are held as whole pesewas, so dividing by 100 as a decimal gives cedis: 12345 prints
    /// as "GHS 123.45" with current-culture separators.
    /// </summary>
    private static string Money(long pesewas) => $"GHS {pesewas / 100m:N2}";

    public static async Task<IReadOnlyList<FeeFinding>> RunAsync(LiteDbContext db,
        CancellationToken cancellationToken = default)
    {
        var bills = await db.StudentBills.AsNoTracking().Select(b => new
        {
            b.Id, b.BillNumber, b.OriginalAmount, b.ExclusionAmount, b.AmountDue, b.AmountPaid, b.Status,
            FirstName = b.Student!.FirstName, LastName = b.Student.LastName, Admission = b.Student.AdmissionNumber
        }).ToListAsync(cancellationToken);
        var paidPerBill = (await db.FeePayments.AsNoTracking().GroupBy(p => p.StudentBillId)
            .Select(g => new { BillId = g.Key, Sum = g.Sum(x => x.AmountPaid), Count = g.Count() })
            .ToListAsync(cancellationToken)).ToDictionary(x => x.BillId);

        var findings = new List<FeeFinding>();

        foreach (var b in bills)
        {
            var name = $"{b.FirstName} {b.LastName}".Trim();
            FeeFinding F(string kind, string severity, string message) => new(
                kind, severity, b.Id, b.BillNumber, name, b.Admission, message);
            // A bill with no payments has no dictionary entry, so paid stays null and the total
            // falls back to 0.
            paidPerBill.TryGetValue(b.Id, out var paid);
            var paidTotal = paid?.Sum ?? 0;

            if (b.Status == BillStatus.Cancelled)
            {
                if (paidTotal > 0)
                    findings.Add(F("payment-on-cancelled-bill", Problem,
                        $"This bill is cancelled but has {Money(paidTotal)} of payments recorded on it."));
                continue;
            }

            // The clamp stops an exclusion larger than the billed amount from giving a negative
            // figure: 5000 billed less 6000 excluded gives 0, not -1000.
            var due = Math.Max(0, b.OriginalAmount - b.ExclusionAmount);
            if (paidTotal != b.AmountPaid)
                findings.Add(F("paid-does-not-match-payments", Problem,
                    $"The bill says {Money(b.AmountPaid)} was paid, but its payments add up to {Money(paidTotal)}."));

            // This uses the bill's stored AmountPaid rather than the payment sum, so the balance
            // check stands apart from the check above. For example, 10000 due less 4000 paid
            // leaves 6000.
            var outstanding = Math.Max(0, due - b.AmountPaid);
            if (outstanding != b.AmountDue)
                findings.Add(F("balance-wrong", Problem,
                    $"The amount due is {Money(b.AmountDue)}, but billed {Money(due)} less paid {Money(b.AmountPaid)} leaves {Money(outstanding)}."));

            // Because paid >= due counts as Paid, a bill whose due is 0 is expected to be Paid
            // even with nothing paid.
            var expected = b.AmountPaid >= due ? BillStatus.Paid
                : b.AmountPaid > 0 ? BillStatus.PartiallyPaid : BillStatus.Pending;
            if (expected != b.Status)
                findings.Add(F("status-wrong", Warning,
                    $"The bill is marked {b.Status}, but the amounts say it should be {expected}."));

            // The due > 0 test keeps zero-due bills from being reported as overpaid.
            if (b.AmountPaid > due && due > 0)
                findings.Add(F("overpaid", Warning,
                    $"More has been paid ({Money(b.AmountPaid)}) than was billed ({Money(due)})."));
        }

        // Payments whose bill no longer exists.
        var billIds = bills.Select(b => b.Id).ToHashSet();
        var orphaned = paidPerBill.Where(p => !billIds.Contains(p.Key)).Select(p => p.Value).ToList();
        // This summary finding has no bill id or bill number and an empty student name, because it
        // covers many payments at once.
        if (orphaned.Count > 0)
            findings.Add(new FeeFinding("payment-without-bill", Problem, null, null, "", "",
                $"{orphaned.Sum(o => o.Count):N0} payments ({Money(orphaned.Sum(o => o.Sum))}) belong to a bill that no longer exists."));

        // Ordering by the bool in descending order puts true first, so problems lead. Within each
        // group, names sort without regard to case, and the empty name of the orphan summary comes
        // first.
        return findings
            .OrderByDescending(f => (f.Severity == Problem))
            .ThenBy(f => f.StudentName, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }
}
