using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using RalleTo.Application.Common;
using RalleTo.Application.Payments;
using EvvoRix.Payments;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace RennoRex.Jobs;

/// <summary>
/// Backstop for provider-charged payments whose outcome never reached us. This job finds
/// pending fee, admission-fee and inventory payments that have sat unresolved past
/// StaleAfter and asks the provider directly, finalizing the ones it confirms.
/// </summary>
public class PaystackFeeStatusCheckJob
{
    // Long enough that the other resolution paths get first chance to resolve the
    // payment; short enough that a captured payment is resolved in minutes, not hours.
    private static readonly TimeSpan StaleAfter = TimeSpan.FromMinutes(5);

    // Past this, a payment is no longer scanned, and pending admission payments older
    // than this are marked Failed. It is also the lower edge of the scan window.
    private static readonly TimeSpan GiveUpAfter = TimeSpan.FromHours(48);

    private readonly IApplicationDbContext _db;
    private readonly IPaymentService _paystack;
    private readonly ITransactionFinalizer _finalizer;
    private readonly ILogger<PaystackFeeStatusCheckJob> _logger;

    public PaystackFeeStatusCheckJob(
        IApplicationDbContext db,
        IPaymentService paystack,
        ITransactionFinalizer finalizer,
        ILogger<PaystackFeeStatusCheckJob> logger)
    {
        _db = db;
        _paystack = paystack;
        _finalizer = finalizer;
        _logger = logger;
    }

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        // All cutoffs come from one captured instant, so the give-up update and the three scans
        // share the same window edges. For example, at 12:00 a payment is checked if created after
        // 12:00 two days earlier and no later than 11:55.
        var now = DateTimeOffset.UtcNow;
        var staleCutoff = now - StaleAfter;
        var giveUpCutoff = now - GiveUpAfter;
        // Runs before the scans, so admission payments past GiveUpAfter are cancelled first and
        // can no longer match the Pending filter below.
        await GiveUpOnStaleAdmissionPaymentsAsync(giveUpCutoff, cancellationToken);

        var popRefs = await _db.PendingFeePayments
            .Where(p => p.Provider == RalleTo.Domain.Enums.PaymentProvider.Paystack
                     && p.ConsumedAt == null
                     && p.CreatedAt <= staleCutoff
                     && p.CreatedAt > giveUpCutoff)
            .Select(p => new { p.SchoolId, p.ReferenceNo })
            .ToListAsync(cancellationToken);

        var admissionRefs = await _db.AdmissionFormPayments
            .Where(p => p.Provider == RalleTo.Domain.Enums.PaymentProvider.Paystack
                     && p.Status == AdmissionPaymentStatus.Pending
                     && p.CreatedAt <= staleCutoff
                     && p.CreatedAt > giveUpCutoff)
            .Select(p => new { p.SchoolId, p.ReferenceNo })
            .ToListAsync(cancellationToken);

        // Inventory purchases share the charge + verify shape with fee payments. Each
        // list is tagged with a payment type so the downstream FinalizeAsync call
        // dispatches to the right handler.
        var inventoryRefs = await _db.InventoryOrders
            .Where(o => o.Provider == RalleTo.Domain.Enums.PaymentProvider.Paystack
                     && o.Status == InventoryOrderStatus.PendingPayment
                     && o.CreatedAt <= staleCutoff
                     && o.CreatedAt > giveUpCutoff)
            .Select(o => new { o.SchoolId, o.ReferenceNo })
            .ToListAsync(cancellationToken);

        // ReferenceNo is asserted non-null here; the queries above do not filter out null
        // references. The third tuple item is the payment type string passed to FinalizeAsync.
        var work = popRefs.Select(r => (r.SchoolId, r.ReferenceNo!, "fee"))
            .Concat(admissionRefs.Select(r => (r.SchoolId, r.ReferenceNo!, "admission-fee")))
            .Concat(inventoryRefs.Select(r => (r.SchoolId, r.ReferenceNo!, "inventory-purchase")))
            .ToList();
        if (work.Count == 0)
        {
            // A run with nothing to check is still a healthy run.
            await WorkerHealthRecorder.RecordAsync(_db, "PaystackFeeStatusCheckJob", succeeded: true, cancellationToken: cancellationToken);
            return;
        }

        foreach (var (schoolId, reference, paymentType) in work)
        {
            try
            {
                // The provider is queried once per reference, one after another, so run time grows
                // with the number of pending payments in the window.
                var verify = await _paystack.VerifyTransactionAsync(reference, cancellationToken);
                // Only react to confirmed captures; anything else keeps waiting.
                if (!verify.Success) continue;

                // The null argument is passed as-is.
                var outcome = await _finalizer.FinalizeAsync(reference, paymentType, schoolId, null, cancellationToken);
                // A failed finalize is only logged. The payment stays pending and is verified
                // again on later runs until it leaves the window.
                if (!outcome.Succeeded)
                {
                    _logger.LogError(
                        "PaystackFeeStatusCheckJob finalize failed for {PaymentType} reference {Reference}: {Errors}",
                        paymentType, reference, string.Join("; ", outcome.Errors));
                }
            }
            catch (Exception ex)
            {
                // A Paystack/API failure for one payment shouldn't abort checking the rest.
                _logger.LogError(ex, "PaystackFeeStatusCheckJob failed checking reference {Reference} for school {SchoolId}", reference, schoolId);
            }
        }

        // Recorded as success even when individual checks or finalizes failed above, because those
        // failures are logged and the loop carries on.
        await WorkerHealthRecorder.RecordAsync(_db, "PaystackFeeStatusCheckJob", succeeded: true, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Marks pending admission payments older than GiveUpAfter as Failed in a single
    /// bulk update, without loading the rows.
    /// </summary>
    private async Task GiveUpOnStaleAdmissionPaymentsAsync(DateTimeOffset giveUpCutoff, CancellationToken cancellationToken)
    {
        // ExecuteUpdateAsync runs straight against the database, not through the change tracker,
        // so it needs no SaveChanges. A payment created exactly at the cutoff is cancelled here,
        // while the scan below requires CreatedAt strictly after the cutoff, so no row is both
        // cancelled and verified.
        var gaveUpCount = await _db.AdmissionFormPayments
            .Where(p => p.Provider == RalleTo.Domain.Enums.PaymentProvider.Paystack
                     && p.Status == AdmissionPaymentStatus.Pending
                     && p.CreatedAt <= giveUpCutoff)
            .ExecuteUpdateAsync(
                setters => setters.SetProperty(p => p.Status, AdmissionPaymentStatus.Failed),
                cancellationToken);

        if (gaveUpCount > 0)
        {
            _logger.LogInformation(
                "PaystackFeeStatusCheckJob gave up on {Count} admission payment(s) unresolved after {Hours}h.",
                gaveUpCount,
                GiveUpAfter.TotalHours);
        }
    }
}
