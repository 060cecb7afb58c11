using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Application.Payments;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RennoRex.Jobs;

/// <summary>
/// Sweeps in-flight Hubtel payments (fee, admission form, and store) whose redirect/callback was
/// lost — the user closed Hubtel's checkout before it could send them back — and queries Hubtel's
/// Transaction Status Check endpoint to learn the real outcome, finalizing paid ones.
///
/// Why this job and not just the callback: a Hubtel Redirect Checkout does not always deliver the
/// redirect back to our success URL reliably. The only authoritative way to know whether a payment
/// that never reported back actually succeeded is to ask Hubtel, which this job does.
///
/// Admission payments still awaiting confirmation after <see cref="GiveUpAfter"/> are resolved as
/// Failed by <see cref="GiveUpOnStaleAdmissionPaymentsAsync"/>, so subsequent sweep passes skip them.
/// </summary>
public class HubtelStatusCheckJob
{
    private readonly IApplicationDbContext _db;
    private readonly IHubtelStatusChecker _checker;
    private readonly ILogger<HubtelStatusCheckJob> _logger;

    public HubtelStatusCheckJob(IApplicationDbContext db, IHubtelStatusChecker checker, ILogger<HubtelStatusCheckJob> logger)
    {
        _db = db;
        _checker = checker;
        _logger = logger;
    }

    // How long a payment must sit unresolved before the sweep starts querying it. Long enough that a
    // payment the user is still actively paying isn't queried while the payment can still genuinely
    // succeed later (a fast charge — mobile money, clicked "Pay" — can resolve in under a minute, so
    // the threshold must comfortably exceed that to avoid racing the live callback or redirect); short
    // enough that a genuinely abandoned payment is resolved well within an hour of the sweep first
    // seeing it.
    private static readonly TimeSpan StaleAfter = TimeSpan.FromMinutes(5);

    // How long after creation a payment stays in the sweep. Past this point the sweep stops querying
    // it, and an admission payment still awaiting confirmation is resolved as Failed.
    // Must comfortably exceed StaleAfter.
    private static readonly TimeSpan GiveUpAfter = TimeSpan.FromHours(48);

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        // One captured clock value keeps both cutoffs and all three queries on the same window.
        // With a 5 minute and 48 hour window at 12:00, a payment qualifies if created after 12:00
        // two days earlier and at or before 11:55.
        var now = DateTimeOffset.UtcNow;
        var staleCutoff = now - StaleAfter;
        var giveUpCutoff = now - GiveUpAfter;

        // Runs before the selection queries so that admission payments past the give-up window are
        // already Failed; the selects also exclude them by CreatedAt > giveUpCutoff, so neither
        // step queries Hubtel for them.
        await GiveUpOnStaleAdmissionPaymentsAsync(giveUpCutoff, cancellationToken);

        // Select only scalar columns, not whole entities, so this holds no tracked EF instances — the
        // checker runs its own reads/writes and must not race this outer context's change tracker.
        var pendingFeeIds = await _db.PendingFeePayments
            .Where(p => (int)p.Provider == (int)PaymentProvider.Hubtel
                && p.ConsumedAt == null
                && p.CreatedAt <= staleCutoff && p.CreatedAt > giveUpCutoff)
            .Select(p => new { p.SchoolId, p.ReferenceNo })
            .ToListAsync(cancellationToken);

        var pendingAdmissionIds = await _db.AdmissionFormPayments
            .Where(p => (int)p.Provider == (int)PaymentProvider.Hubtel
                && (int)p.Status == (int)AdmissionPaymentStatus.Pending
                && p.CreatedAt <= staleCutoff && p.CreatedAt > giveUpCutoff)
            .Select(p => new { p.SchoolId, p.ReferenceNo })
            .ToListAsync(cancellationToken);

        var pendingOrderIds = await _db.InventoryOrders
            .Where(o => (int)o.Provider == (int)PaymentProvider.Hubtel
                && (int)o.Status == (int)InventoryOrderStatus.PendingPayment
                && o.CreatedAt <= staleCutoff && o.CreatedAt > giveUpCutoff)
            .Select(o => new { o.SchoolId, o.ReferenceNo })
            .ToListAsync(cancellationToken);

        // Duplicates across the three tables collapse into one check, since the checker is called
        // per (SchoolId, ReferenceNo) pair; the same reference under two schools stays as two
        // entries.
        var staleIds = pendingFeeIds
            .Select(r => (r.SchoolId, r.ReferenceNo))
            .Concat(pendingAdmissionIds.Select(r => (r.SchoolId, r.ReferenceNo)))
            .Concat(pendingOrderIds.Select(r => (r.SchoolId, r.ReferenceNo)))
            .Distinct()
            .ToList();

        // Health is still recorded on an empty sweep so an idle run reads as a live worker.
        if (staleIds.Count == 0)
        {
            await WorkerHealthRecorder.RecordAsync(_db, "HubtelStatusCheckJob", succeeded: true, cancellationToken: cancellationToken);
            return;
        }

        // References are checked one at a time, so a slow Hubtel response delays the rest of the
        // sweep.
        foreach (var (schoolId, referenceNo) in staleIds)
        {
            try
            {
                await _checker.CheckAndFinalizeAsync(schoolId, referenceNo, cancellationToken);
            }
            catch (Exception ex)
            {
                // One bad reference (or a transient Hubtel error) must not abort the rest of the sweep.
                _logger.LogError(ex, "HubtelStatusCheckJob failed checking reference {Reference} for school {SchoolId}", referenceNo, schoolId);
            }
        }

        // Recorded as healthy even when individual checks threw, because per-reference failures
        // are logged and skipped rather than failing the run.
        await WorkerHealthRecorder.RecordAsync(_db, "HubtelStatusCheckJob", succeeded: true, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Permanently fails Hubtel admission form payments still awaiting confirmation that were created
    /// at or before <paramref name="giveUpCutoff"/> (see <see cref="GiveUpAfter"/>). An abandoned
    /// checkout that never redirects back has nothing else to mark it, so without this it would stay
    /// awaiting confirmation forever.
    /// </summary>
    private async Task GiveUpOnStaleAdmissionPaymentsAsync(DateTimeOffset giveUpCutoff, CancellationToken cancellationToken)
    {
        // CreatedAt <= giveUpCutoff is the exact complement of the sweep's CreatedAt >
        // giveUpCutoff, so each awaiting admission payment is either queried or failed, never
        // both.
        var abandonedCount = await _db.AdmissionFormPayments
            .Where(p => (int)p.Provider == (int)PaymentProvider.Hubtel
                && (int)p.Status == (int)AdmissionPaymentStatus.Pending
                && p.CreatedAt <= giveUpCutoff)
            .ExecuteUpdateAsync(setters => setters.SetProperty(p => p.Status, AdmissionPaymentStatus.Failed), cancellationToken);

        if (abandonedCount > 0)
        {
            _logger.LogInformation("HubtelStatusCheckJob gave up on {Count} admission payment(s) unresolved after {Hours}h.", abandonedCount, GiveUpAfter.TotalHours);
        }
    }
}
