/*
 * Turns a Hubtel payment-status callback into a recorded payment. Blank or unsuccessful references
 * stop early. Otherwise the reference is looked up across five pending-payment tables in a fixed
 * order to get a payment type and school. Both are passed, with a small JSON document holding the
 * channel, to the transaction finalizer. Unmatched references and finalizer failures are logged
 * and raised as platform notifications, each with a dedupe key built from the reference.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Application.PlatformNotifications;
using RalleTo.Domain.Entities;
using System.Text.Json;

namespace RalleTo.Application.Payments;

/// <summary>
/// Handles a Hubtel status callback: finds the pending fee, admission-fee, subscription,
/// SMS top-up or inventory record by its client reference, then delegates to
/// <see cref="ITransactionFinalizer"/>.
/// </summary>
public class HubtelCallbackProcessor(
    IApplicationDbContext db,
    ITransactionFinalizer finalizer,
    IPlatformNotifier notifier,
    ILogger<HubtelCallbackProcessor> logger) : IHubtelCallbackProcessor
{
    public async Task ProcessAsync(string clientReference, bool isSuccessful, string? channel, CancellationToken cancellationToken = default)
    {
        // Blank references return before any database query and send no notification, because
        // there is nothing to look up or reconcile.
        if (string.IsNullOrWhiteSpace(clientReference))
        {
            logger.LogWarning("Hubtel callback had no client reference.");
            return;
        }
        var reference = clientReference;   // constant from here
        // Unsuccessful callbacks only log and return, so nothing is written for that reference
        // here.
        if (!isSuccessful) { logger.LogInformation("Hubtel reference {Reference} not yet successful - not finalizing.", reference); return; }
        var match = await ResolveReferenceAsync(reference, cancellationToken);
        if (match is null)
        {
            logger.LogWarning("Hubtel callback for reference {Reference} matched no pending payment.", reference);
            // The dedupe key is built from the reference, so repeated callbacks for the same
            // unmatched reference share one key.
            await notifier.NotifyAsync("hubtel.payment.unmatched",
                "Hubtel payment couldn't be matched",
                $"A successful Hubtel payment (reference {reference}) doesn't match any pending fee/admission payment - needs manual reconciliation.",
                dedupeKey: "hubtel-unmatched:" + reference, cancellationToken: cancellationToken);
            return;
        }
        var (paymentType, schoolId) = match.Value;
        // The document is disposed when the method returns, after FinalizeAsync has finished with
        // its root element; a null channel serializes as {"channel":null}.
        using var webhookData = JsonSerializer.SerializeToDocument(new { channel });
        var result = await finalizer.FinalizeAsync(reference, paymentType, schoolId, webhookData.RootElement, cancellationToken);
        if (!result.Succeeded)
        {
            // Errors are joined with "; ", so errors "a" and "b" give "a; b".
            var detail = string.Join("; ", result.Errors);
            logger.LogError("Hubtel finalize failed for {PaymentType} reference {Reference}: {Errors}", paymentType, reference, detail);
            // Unlike the unmatched notice, this one passes the school id, which is known once a
            // table has matched.
            await notifier.NotifyAsync("hubtel.payment.finalize-failed",
                "Hubtel payment couldn't be recorded",
                $"Hubtel reported reference {reference} ({paymentType}) as paid, but recording it failed: {detail}",
                schoolId, dedupeKey: "hubtel-finalize-failed:" + reference, cancellationToken: cancellationToken);
        }
    }

    /// <summary>
    /// Tables are checked in the order fee, admission, subscription, SMS top-up, then inventory.
    /// The first table holding the ReferenceNo wins, so a reference found in two tables resolves to
    /// the earlier type. Casting SchoolId to Guid? makes FirstOrDefaultAsync return null rather
    /// than Guid.Empty when no row matches.
    /// </summary>
    private async Task<(string PaymentType, Guid SchoolId)?> ResolveReferenceAsync(string reference, CancellationToken ct)
    {
        var fee = await db.PendingFeePayments.Where(p => p.ReferenceNo == reference)
            .Select(p => (Guid?)p.SchoolId).FirstOrDefaultAsync(ct);
        if (fee.HasValue) return ("fee", fee.Value);

        var admission = await db.AdmissionFormPayments.Where(p => p.ReferenceNo == reference)
            .Select(p => (Guid?)p.SchoolId).FirstOrDefaultAsync(ct);
        if (admission.HasValue) return ("admission-fee", admission.Value);

        var subscription = await db.SubscriptionPayments.Where(p => p.ReferenceNo == reference)
            .Select(p => (Guid?)p.SchoolId).FirstOrDefaultAsync(ct);
        if (subscription.HasValue) return ("subscription", subscription.Value);

        var topup = await db.SmsTopupPurchases.Where(p => p.ReferenceNo == reference)
            .Select(p => (Guid?)p.SchoolId).FirstOrDefaultAsync(ct);
        if (topup.HasValue) return ("sms-topup", topup.Value);

        var inventory = await db.InventoryOrders.Where(o => o.ReferenceNo == reference)
            .Select(o => (Guid?)o.SchoolId).FirstOrDefaultAsync(ct);
        if (inventory.HasValue) return ("inventory-purchase", inventory.Value);

        // Null means no table held the reference, which the caller reports as unmatched.
        return null;
    }
}
