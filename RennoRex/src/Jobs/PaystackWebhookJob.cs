/*
 * Takes a Paystack webhook payload, reads its "event" and "data" properties, and routes it to a
 * handler for invoice and payment-request events, card charges, or transfer outcomes. Invoices are
 * found in the application database by provider plus request code or reference. A set PaidAt makes
 * later deliveries of the same payment do nothing. A newly paid invoice gets one follow-up: assess
 * activation when it has an assess organization id, onboarding finalize when it has an onboarding
 * request id, or a 30-day extension for Subscription invoices. HandleAsync catches and logs every
 * exception, so the caller never sees one.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Activity;
using RalleTo.Application.Assess;
using RalleTo.Application.Common;
using RalleTo.Application.LiteLicences;
using RalleTo.Application.Payments;
using RalleTo.Application.PlatformNotifications;
using RalleTo.Application.Schools;
using RalleTo.Domain.Enums;

namespace RennoRex.Jobs;

/// <summary>
/// Handles one payload per HandleAsync call. All database changes go through the single injected
/// context, so a SaveChangesAsync in one method also saves changes made earlier in another.
/// </summary>
public class PaystackWebhookJob
{
    private readonly ILogger<PaystackWebhookJob> _logger;
    private readonly RalleTo.Application.Common.IApplicationDbContext _db;
    /// <summary>
    /// Resolves the assess payment, assess billing, onboarding and licence services only when a
    /// branch needs them, rather than taking them through the constructor.
    /// </summary>
    private readonly IServiceProvider _services;
    private readonly ITransactionFinalizer _finalizer;
    private readonly IActivityLogger _activityLogger;
    private readonly IPlatformNotifier _platformNotifier;
    private readonly ISchoolTransferService _transfers;
    private readonly RalleTo.Application.Identity.IAuthEpochService _epochs;

    public PaystackWebhookJob(
        ILogger<PaystackWebhookJob> logger,
        RalleTo.Application.Common.IApplicationDbContext db,
        IServiceProvider services,
        ITransactionFinalizer finalizer,
        IActivityLogger activityLogger,
        IPlatformNotifier platformNotifier,
        RalleTo.Application.Identity.IAuthEpochService epochs,
        ISchoolTransferService transfers)
    {
        _logger = logger;
        _db = db;
        _services = services;
        _finalizer = finalizer;
        _activityLogger = activityLogger;
        _platformNotifier = platformNotifier;
        _epochs = epochs;
        _transfers = transfers;
    }

    /// <summary>
    /// Returns normally in every case, including malformed JSON and cancellation, because the whole
    /// body sits inside the try.
    /// </summary>
    public async Task HandleAsync(string payload, CancellationToken cancellationToken = default)
    {
        try
        {
            // The using keeps the document alive until every awaited handler finishes, which
            // matters because the handlers read JsonElement values that depend on it.
            using var doc = JsonDocument.Parse(payload);
            var root = doc.RootElement;
            if (!root.TryGetProperty("event", out var evtEl))
            {
                _logger.LogWarning("Paystack webhook missing event: {Payload}", payload);
                return;
            }

            // A null event value becomes an empty string. It matches no case below and is logged
            // as unsupported.
            var evtType = evtEl.GetString() ?? string.Empty;
            evtType = evtType.Trim();
            if (!root.TryGetProperty("data", out var data))
            {
                _logger.LogWarning("Paystack webhook missing data for {Event}", evtType);
                return;
            }

            // Payment-request and invoice events are both handled as invoice events
            if (string.Equals(evtType, "paymentrequest.pending", StringComparison.OrdinalIgnoreCase)
                || string.Equals(evtType, "invoice.paid", StringComparison.OrdinalIgnoreCase)
                || string.Equals(evtType, "invoice.payment_failed", StringComparison.OrdinalIgnoreCase)
                || evtType.StartsWith("invoice.", StringComparison.OrdinalIgnoreCase))
            {
                await HandleInvoiceEventAsync(evtType, data, cancellationToken);
                return;
            }

            // These cases use exact, case-sensitive matching, unlike the invoice check above, so
            // "Charge.Success" would be ignored.
            switch (evtType)
            {
                case "paymentrequest.success":
                    await HandlePaymentRequestSuccessAsync(data, cancellationToken);
                    break;

                case "charge.success":
                    await HandleChargeSuccessAsync(data, cancellationToken);
                    break;

                case "transfer.success":
                case "transfer.failed":
                case "transfer.reversed":
                    await HandleTransferEventAsync(evtType, data, cancellationToken);
                    break;

                default:
                    _logger.LogInformation("Ignoring unsupported Paystack event {Event}", evtType);
                    break;
            }
        }
        catch (Exception ex)
        {
            // Nothing is rethrown. The job runner sees success even when processing failed, and
            // only this log records it.
            _logger.LogError(ex, "Failed processing Paystack webhook payload");
        }
    }

    /// Paystack asynchronously resolves each transfer. On these events we reconcile
    /// the outcome against the line whose transfer code matches.
    private async Task HandleTransferEventAsync(string eventType, JsonElement data, CancellationToken ct)
    {
        // The reference is the transfer code matched against a stored line. A missing reference
        // and an empty one are both rejected below.
        var code = data.TryGetProperty("reference", out var c) ? c.GetString() : null;
        if (string.IsNullOrWhiteSpace(code))
        {
            _logger.LogWarning("{Event} missing reference: {Data}", eventType, data.ToString());
            return;
        }

        // transfer.failed and transfer.reversed both count as failure.
        var success = string.Equals(eventType, "transfer.success", StringComparison.OrdinalIgnoreCase);
        string? reason = null;
        if (!success)
        {
            // The fallback text is used when "reason" is absent or not a JSON string.
            reason = data.TryGetProperty("reason", out var r) && r.ValueKind == JsonValueKind.String
                ? r.GetString() : "This transfer failed.";
        }

        // Codes starting with "ASW" are finalized by the assess payment service. Every other code
        // goes to the school transfer service.
        if (code.StartsWith("ASW", StringComparison.Ordinal))
        {
            await _services.GetRequiredService<IAssessPaymentService>().FinalizeTransferAsync(code, success, reason, ct);
            return;
        }

        await _transfers.FinalizeTransferLineAsync(code, success, reason, ct);
    }

    private async Task HandlePaymentRequestSuccessAsync(JsonElement data, CancellationToken ct)
    {
        var requestCode = data.TryGetProperty("request_code", out var rcEl) ? rcEl.GetString() : null;
        if (string.IsNullOrWhiteSpace(requestCode))
        {
            _logger.LogWarning("paymentrequest.success missing request_code");
            return;
        }

        // The receive time is used when paid_at is missing, not a string, or unparsable.
        var paidAt = DateTimeOffset.UtcNow;
        if (data.TryGetProperty("paid_at", out var paidEl) && paidEl.ValueKind == JsonValueKind.String && DateTimeOffset.TryParse(paidEl.GetString(), out var parsed))
        {
            paidAt = parsed;
        }

        // Matches on RequestCode, whereas HandleInvoiceEventAsync matches on Reference.
        var invoice = await _db.Invoices.FirstOrDefaultAsync(i => i.Provider == "Paystack" && i.RequestCode == requestCode, ct);
        if (invoice is null)
        {
            _logger.LogWarning("No invoice found for Paystack request_code {RequestCode}", requestCode);
            return;
        }

        // This check stops a redelivered event from marking the invoice paid again or repeating
        // the follow-up.
        if (invoice.PaidAt is not null)
        {
            return; // Already marked as paid
        }

        // An Assess invoice is marked paid by its own activation, which does nothing for one
        // already marked paid.
        if (await ActivateAssessIfApplicableAsync(invoice, ct)) return;

        // Set before FinalizeOnboardingIfApplicableAsync, which may clear it again on failure.
        invoice.PaidAt = paidAt;
        // PaidAt is saved before the onboarding or renewal follow-up runs. An onboarding whose
        // finalize fails clears it again, so a later event for the invoice can retry.
        await _db.SaveChangesAsync(ct);

        await FinalizeOnboardingIfApplicableAsync(invoice, ct);
    }

    private async Task HandleChargeSuccessAsync(JsonElement data, CancellationToken ct)
    {
        // Without metadata, a charge with no matching hosted-page invoice is rejected at the check
        // below.
        var hasMetadata = data.TryGetProperty("metadata", out var metadata);

        // Is this charge an invoice being paid through its hosted page? The referrer
        // carries the page slug.
        string? reqCode = null;
        if (hasMetadata && metadata.TryGetProperty("referrer", out var refEl))
        {
            var referrer = refEl.GetString();
            if (!string.IsNullOrWhiteSpace(referrer))
            {
                // Takes the last '/'-separated segment, so a referrer ending in "/abc123" gives
                // "abc123". A referrer ending in '/' gives an empty segment, which the next check
                // skips.
                reqCode = referrer.Split('/').LastOrDefault();
            }
        }
        if (!string.IsNullOrWhiteSpace(reqCode))
        {
            // If no invoice matches, or it has neither an assess organization nor an onboarding
            // request, control falls through to the metadata-based handling below.
            var inv = await _db.Invoices.FirstOrDefaultAsync(i => i.Provider == "Paystack" && i.RequestCode == reqCode, ct);
            if (inv is not null)
            {
                if (await ActivateAssessIfApplicableAsync(inv, ct)) return;

                // When PaidAt is already set, this branch does nothing and still returns, so a
                // duplicate event never reaches the metadata paths.
                if (inv.OnboardingRequestId is Guid slugOnboardingId)
                {
                    if (inv.PaidAt is null)
                    {
                        var slugPaidAt = DateTimeOffset.UtcNow;
                        if (data.TryGetProperty("paid_at", out var paidEl) && paidEl.ValueKind == JsonValueKind.String && DateTimeOffset.TryParse(paidEl.GetString(), out var parsed))
                        {
                            slugPaidAt = parsed;
                        }
                        // Finalize runs before PaidAt is saved, the reverse of the order in
                        // HandlePaymentRequestSuccessAsync.
                        var slugResult = await _services.GetRequiredService<ISchoolOnboardingService>().FinalizePaidAsync(slugOnboardingId, inv.Reference, ct);
                        if (!slugResult.Succeeded)
                        {
                            // As with invoice.paid, a failed finalize returns before PaidAt is set,
                            // so a redelivered charge.success for this slug can retry the onboarding.
                            _logger.LogWarning("FinalizePaid failed for onboarding {OnboardingId}: {Errors}", slugOnboardingId, string.Join("; ", slugResult.Errors));
                            return;
                        }
                        // PaidAt takes the charge's paid_at, whereas the invoice.paid path stamps
                        // the current time.
                        inv.PaidAt = slugPaidAt;
                        await _db.SaveChangesAsync(ct);
                    }
                    return;
                }
            }
        }

        // Both metadata and a top-level reference are needed for every branch below.
        if (!hasMetadata || !data.TryGetProperty("reference", out var refProp))
        {
            _logger.LogWarning("Paystack charge.success missing metadata/reference.");
            return;
        }

        var reference = refProp.GetString();
        var paymentType = metadata.TryGetProperty("paymentType", out var ptEl) ? ptEl.GetString() : null;

        // Renvovex Lite card payment: mark the order paid and issue the machine licence.
        if (string.Equals(paymentType, "renvovex-lite", StringComparison.Ordinal)
            && !string.IsNullOrWhiteSpace(reference))
        {
            // An amount that is absent or not an integer is passed on as -1. The currency may be
            // null.
            var amount = data.TryGetProperty("amount", out var amEl) && amEl.TryGetInt64(out var amVal) ? amVal : -1L;
            var currency = data.TryGetProperty("currency", out var curEl) ? curEl.GetString() : null;
            var service = _services.GetRequiredService<ILiteLicenceService>();
            var liteResult = await service.ConfirmPaidAsync(reference, amount, currency, ct);
            if (!liteResult.Succeeded)
            {
                _logger.LogWarning("Renvovex Lite licence {Reference} was not issued: {Errors}", reference, string.Join("; ", liteResult.Errors));
            }
            return;
        }

        // These four payment types all go to the same confirm call.
        if ((string.Equals(paymentType, "assess-sitting", StringComparison.Ordinal)
                || string.Equals(paymentType, "assess-event", StringComparison.Ordinal)
                || string.Equals(paymentType, "assess-booking", StringComparison.Ordinal)
                || string.Equals(paymentType, "assess-invoice", StringComparison.Ordinal))
            && !string.IsNullOrWhiteSpace(reference))
        {
            var amount = data.TryGetProperty("amount", out var amEl) && amEl.TryGetInt64(out var amVal) ? amVal : -1L;
            var currency = data.TryGetProperty("currency", out var curEl) ? curEl.GetString() : null;
            var service = _services.GetRequiredService<IAssessPaymentService>();
            // Currency is passed last here, after the token, unlike in the licence call above.
            var confirmResult = await service.ConfirmAsync(reference, amount, ct, currency);
            if (!confirmResult.Succeeded)
            {
                _logger.LogWarning("Assess payment {Reference} was not confirmed: {Errors}", reference, string.Join("; ", confirmResult.Errors));
            }
            return;
        }

        // Anything else needs a non-blank reference, a payment type, and a schoolId that parses as
        // a GUID. Otherwise it is only logged at information level.
        if (string.IsNullOrWhiteSpace(reference) || string.IsNullOrWhiteSpace(paymentType) || !TryGetGuid(metadata, "schoolId", out var schoolId))
        {
            _logger.LogInformation("charge.success without recognizable paymentType/schoolId metadata; ignoring.");
            return;
        }

        // The whole data element is passed so the finalizer can read charge details itself.
        var result = await _finalizer.FinalizeAsync(reference, paymentType, schoolId, data, ct);
        if (!result.Succeeded)
        {
            _logger.LogError("Paystack charge.success finalize failed for {PaymentType} reference {Reference}: {Errors}",
                paymentType, reference, string.Join("; ", result.Errors));
        }
    }

    private async Task HandleInvoiceEventAsync(string eventType, JsonElement data, CancellationToken ct)
    {
        // GetRawText with the quotes trimmed accepts both numeric and string values: 42 becomes
        // "42", and "INV-1" in quotes becomes INV-1. invoice_number takes priority over id.
        var reference = data.TryGetProperty("invoice_number", out var refEl) ? refEl.GetRawText().Trim('\"')
            : data.TryGetProperty("id", out var idEl) ? idEl.GetRawText().Trim('\"')
            : null;
        var pdfUrl = data.TryGetProperty("pdf_url", out var pdfEl) ? pdfEl.GetString() : null;

        // We match our invoice by reference.
        RalleTo.Domain.Entities.Invoice? invoice = !string.IsNullOrWhiteSpace(reference)
            ? await _db.Invoices.FirstOrDefaultAsync(i => i.Provider == "Paystack" && i.Reference == reference, ct)
            : null;

        // The PDF link is only filled in when none is stored, so a later event cannot overwrite
        // it. This runs for every invoice event type, including those with no handling below.
        if (invoice != null && !string.IsNullOrWhiteSpace(pdfUrl) && string.IsNullOrWhiteSpace(invoice.PdfUrl))
        {
            invoice.PdfUrl = pdfUrl;
            await _db.SaveChangesAsync(ct);
        }

        // --- Invoice issued: log it and notify the platform ---
        if (string.Equals(eventType, "paymentrequest.pending", StringComparison.OrdinalIgnoreCase))
        {
            // An unknown invoice or school here means nothing is logged or notified.
            if (invoice != null)
            {
                var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == invoice.SchoolId, ct);
                if (school != null)
                {
                    await _activityLogger.LogAsync(school.Id, "system@renvovex.com", "subscription.invoice_created",
                        $"Invoice {invoice.Reference} created; due {invoice.DueAt:dd MMM yyyy}", cancellationToken: ct);
                    await _platformNotifier.NotifyAsync("subscription.invoice_created",
                        "Invoice created for " + school.Name,
                        $"Invoice {invoice.Reference} due {invoice.DueAt:dd MMM yyyy}",
                        school.Id, null, ct);
                }
            }
            return;
        }

        if (string.Equals(eventType, "invoice.paid", StringComparison.OrdinalIgnoreCase))
        {
            // Unknown invoice, or already marked paid: this event is a no-op.
            if (invoice is null || invoice.PaidAt is not null) return;

            // Assess organizations pay through the same invoice pipeline
            if (await ActivateAssessIfApplicableAsync(invoice, ct)) return;

            // A signup invoice finalizes the onboarding pipeline.
            if (invoice.OnboardingRequestId is Guid invOnboardingId)
            {
                // If the onboarding request row no longer exists, the invoice falls through and is
                // marked paid like any other invoice.
                var pending = await _db.SchoolOnboardingRequests.FirstOrDefaultAsync(o => o.Id == invOnboardingId, ct);
                if (pending != null)
                {
                    var finalizeResult = await _services.GetRequiredService<ISchoolOnboardingService>().FinalizePaidAsync(invOnboardingId, invoice.Reference, ct);
                    if (!finalizeResult.Succeeded)
                    {
                        // As in the slug path of charge.success, a failed finalize returns before
                        // PaidAt is set. A later invoice.paid for the same invoice can therefore
                        // retry the onboarding.
                        _logger.LogWarning("Onboarding finalize failed for {ObId}: {Errors}", invOnboardingId, string.Join("; ", finalizeResult.Errors));
                        return;
                    }
                    // Saved only after a successful finalize, so a failed attempt leaves PaidAt
                    // null and a redelivery can retry.
                    invoice.PaidAt = DateTimeOffset.UtcNow;
                    await _db.SaveChangesAsync(ct);
                    return;
                }
            }

            // Otherwise it's marked paid, and only a renewal (Subscription) invoice extends the
            // school's subscription.
            invoice.PaidAt = DateTimeOffset.UtcNow;
            // ExtendSubscriptionAsync saves PaidAt together with the school changes in its own
            // SaveChangesAsync, so only the other branch saves here.
            if (invoice.Type == InvoiceType.Subscription)
                await ExtendSubscriptionAsync(invoice, ct);
            else
                await _db.SaveChangesAsync(ct);
            return;
        }

        // Other invoice.* events, such as invoice.create, only get the PDF update above.
        if (string.Equals(eventType, "invoice.payment_failed", StringComparison.OrdinalIgnoreCase)
            && invoice != null)
        {
            var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == invoice.SchoolId, ct);
            if (school != null)
            {
                await _activityLogger.LogAsync(school.Id, "system@renvovex.com", "subscription.invoice_payment_failed",
                    "Payment failed for invoice " + invoice.Reference + ".", cancellationToken: ct);
                await _platformNotifier.NotifyAsync("subscription.invoice_payment_failed",
                    "Invoice payment failed - " + school.Name,
                    "Invoice " + invoice.Reference + " failed to charge.",
                    school.Id, null, ct);
            }
        }
    }

    /// <summary>
    /// A paid renewal invoice, whether Paystack reports it as invoice.paid or as
    /// paymentrequest.success, extends the school's subscription.
    /// </summary>
    private async Task ExtendSubscriptionAsync(RalleTo.Domain.Entities.Invoice invoice, CancellationToken ct)
    {
        // A missing school ends the method before any save or notification.
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == invoice.SchoolId, ct);
        if (school == null) return;

        // Extends from whichever is later, now or the current end. An end date 10 days away
        // becomes 40 days from now. A null or past end date becomes 30 days from now.
        var newEndsAt = (school.SubscriptionEndsAt is { } curEnd && curEnd > DateTimeOffset.UtcNow
            ? curEnd
            : DateTimeOffset.UtcNow).AddDays(30);

        school.SubscriptionEndsAt = newEndsAt;
        school.SubscriptionStatus = SubscriptionStatus.Active;
        // Saved before BumpSchoolAsync runs, so that call only happens once the new end date is
        // stored.
        await _db.SaveChangesAsync(ct);

        await _epochs.BumpSchoolAsync(school.Id);

        await _activityLogger.LogAsync(school.Id, "system@renvovex.com", "subscription.invoice_paid",
            $"Invoice {invoice.Reference} was paid. Subscription extends to {newEndsAt:dd MMM yyyy}", cancellationToken: ct);
        await _platformNotifier.NotifyAsync("subscription.renewed",
            school.Name + " renewed their subscription",
            $"Subscription extended to {newEndsAt:dd MMM yyyy}.",
            school.Id, null, ct);
    }

    /// <summary>
    /// A property that is not a JSON string makes GetString throw, and HandleAsync catches that. A
    /// string that is not a GUID returns false with value left as default.
    /// </summary>
    private static bool TryGetGuid(JsonElement metadata, string propertyName, out Guid value)
    {
        value = default;
        return metadata.TryGetProperty(propertyName, out var el) && Guid.TryParse(el.GetString(), out value);
    }

    /// Invoices tied to an assess organization activate through the assess billing
    /// pipeline rather than onboarding or school renewal.
    private async Task<bool> ActivateAssessIfApplicableAsync(RalleTo.Domain.Entities.Invoice invoice, CancellationToken ct)
    {
        // Returns true whenever an assess organization id is present, even if activation failed.
        // Callers then stop and skip onboarding, renewal and PaidAt handling.
        if (invoice.AssessOrganizationId is null) return false;
        var result = await _services.GetRequiredService<IAssessBillingService>().ActivateFromInvoiceAsync(invoice.Id, ct);
        if (!result.Succeeded)
        {
            _logger.LogWarning("Assess activation failed for invoice {InvoiceId}: {Errors}", invoice.Id, string.Join("; ", result.Errors));
        }
        return true;
    }

    /// <summary>
    /// Called only after PaidAt has been saved. It finalizes onboarding, extends a subscription, or
    /// does nothing more.
    /// </summary>
    private async Task FinalizeOnboardingIfApplicableAsync(RalleTo.Domain.Entities.Invoice invoice, CancellationToken ct)
    {
        if (await ActivateAssessIfApplicableAsync(invoice, ct)) return;

        // Of the invoices with no onboarding request, only a renewal (Subscription) invoice extends
        // the subscription; any other needs nothing more after being marked paid.
        if (invoice.OnboardingRequestId is not Guid onboardingId)
        {
            if (invoice.Type == InvoiceType.Subscription)
                await ExtendSubscriptionAsync(invoice, ct);
        }
        else
        {
            // On success PaidAt stays as already saved, and nothing further is written here.
            var finalizeResult = await _services.GetRequiredService<ISchoolOnboardingService>().FinalizePaidAsync(onboardingId, invoice.Reference, ct);
            if (!finalizeResult.Succeeded)
            {
                _logger.LogWarning("FinalizePaid failed for onboarding {OnboardingId}: {Errors}", onboardingId, string.Join("; ", finalizeResult.Errors));
                // Only while the onboarding is still pending: one that another event for this
                // invoice finalized meanwhile keeps the invoice paid.
                if (await _db.SchoolOnboardingRequests.AnyAsync(o => o.Id == onboardingId, ct))
                {
                    invoice.PaidAt = null;
                    await _db.SaveChangesAsync(ct);
                }
            }
        }
    }
}
