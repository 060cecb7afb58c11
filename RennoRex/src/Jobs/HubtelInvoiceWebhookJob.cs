/*
 * Finalizes a Hubtel invoice from its payment callback, run as a background job with the raw
 * payload. HandleAsync parses the payload, keeps only callbacks with an invoice id and a
 * Successful status, and loads the matching Hubtel invoice. A set PaidAt ends the work, so
 * repeated callbacks do nothing. The invoice is then routed by what it belongs to, in order: an
 * assess organization, an onboarding request, a school subscription, or none of these, and the
 * routes other than assess stamp PaidAt on success.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Activity;
using RalleTo.Application.Assess;
using RalleTo.Application.Common;
using RalleTo.Application.Identity;
using RalleTo.Application.PlatformNotifications;
using RalleTo.Application.Schools;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using Calsario.Hubtel.Invoices;

namespace RennoRex.Jobs;

public class HubtelInvoiceWebhookJob
{
    private readonly ILogger<HubtelInvoiceWebhookJob> _logger;
    private readonly IApplicationDbContext _db;
    /// <summary>
    /// Resolves the assess billing and school onboarding services only on the paths that need them;
    /// GetRequiredService throws if either is not registered.
    /// </summary>
    private readonly IServiceProvider _services;
    private readonly IActivityLogger _activityLogger;
    private readonly IPlatformNotifier _platformNotifier;
    private readonly IInvoiceCallbackParser _callbackParser;
    private readonly IAuthEpochService _epochs;

    public HubtelInvoiceWebhookJob(
        ILogger<HubtelInvoiceWebhookJob> logger,
        IApplicationDbContext db,
        IServiceProvider services,
        IActivityLogger activityLogger,
        IPlatformNotifier platformNotifier,
        IAuthEpochService epochs,
        IInvoiceCallbackParser callbackParser)
    {
        _logger = logger;
        _db = db;
        _services = services;
        _activityLogger = activityLogger;
        _platformNotifier = platformNotifier;
        _epochs = epochs;
        _callbackParser = callbackParser;
    }

    public async Task HandleAsync(string payload, CancellationToken cancellationToken = default)
    {
        // A payload that cannot be parsed is logged, not thrown back at Hangfire.
        string? invoiceId, status;
        try
        {
            // Any exception from the parser is caught here, not only a format error.
            var callback = _callbackParser.Parse(payload);
            invoiceId = callback.Data?.InvoiceId;
            status = callback.Status;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Hubtel invoice webhook payload was not valid: {Payload}", payload);
            return;
        }

        if (string.IsNullOrWhiteSpace(invoiceId))
        {
            _logger.LogWarning("Hubtel invoice webhook missing Data.InvoiceId: {Payload}", payload);
            return;
        }

        // Only a successful collection finalizes the invoice; any other status is ignored.
        if (!string.Equals(status, "Successful", StringComparison.OrdinalIgnoreCase))
        {
            _logger.LogInformation("Hubtel invoice {InvoiceId} reported status '{Status}' - not finalizing.", invoiceId, status);
            return;
        }

        // Matched on provider and reference together, so a row from another provider that has the
        // same reference value is not picked up.
        var invoice = await _db.Invoices
            .FirstOrDefaultAsync(i => i.Provider == "Hubtel" && i.Reference == invoiceId, cancellationToken);
        if (invoice is null)
        {
            _logger.LogWarning("No invoice found for Hubtel InvoiceId {InvoiceId}", invoiceId);
            return;
        }
        if (invoice.PaidAt.HasValue)
        {
            return; // already finalized.
        }

        // Checked before the onboarding and school links, so an invoice tied to an assess
        // organization goes only through assess activation; this branch does not set PaidAt
        // itself, and a failed activation is only logged.
        if (invoice.AssessOrganizationId.HasValue)
        {
            var assessResult = await _services.GetRequiredService<IAssessBillingService>()
                .ActivateFromInvoiceAsync(invoice.Id, cancellationToken);
            if (!assessResult.Succeeded)
            {
                _logger.LogWarning("Assess activation failed for invoice {InvoiceId}: {Errors}", invoice.Id, string.Join("; ", assessResult.Errors));
            }
            return;
        }

        if (invoice.OnboardingRequestId.HasValue)
        {
            var onboardingId = invoice.OnboardingRequestId.Value;
            var onboarding = await _db.SchoolOnboardingRequests.FirstOrDefaultAsync(o => o.Id == onboardingId, cancellationToken);
            // If the onboarding request row is missing, the invoice falls through to the school
            // checks below instead of stopping here.
            if (onboarding is not null)
            {
                var result = await _services.GetRequiredService<ISchoolOnboardingService>()
                    .FinalizePaidAsync(onboardingId, invoice.Reference, cancellationToken);
                if (!result.Succeeded)
                {
                    _logger.LogWarning("Hubtel onboarding finalize failed for {OnboardingId}: {Errors}",
                        onboardingId, string.Join("; ", result.Errors));
                    // Returning without PaidAt leaves the invoice open, so a later callback for it
                    // runs the finalize again.
                    return;
                }
                invoice.PaidAt = DateTimeOffset.UtcNow;
                await _db.SaveChangesAsync(cancellationToken);
                return;
            }
        }

        // Invoices with no school, with a school that no longer loads, or of a non-subscription
        // type are only marked paid, with no further effect.
        if (!invoice.SchoolId.HasValue)
        {
            invoice.PaidAt = DateTimeOffset.UtcNow;
            await _db.SaveChangesAsync(cancellationToken);
            return;
        }

        var schoolId = invoice.SchoolId.Value;

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
        {
            invoice.PaidAt = DateTimeOffset.UtcNow;
            await _db.SaveChangesAsync(cancellationToken);
            return;
        }

        if (invoice.Type != InvoiceType.Subscription)
        {
            invoice.PaidAt = DateTimeOffset.UtcNow;
            await _db.SaveChangesAsync(cancellationToken);
            return;
        }

        // Renewal stacks on time still left: a subscription ending in 10 days is pushed to 40 days
        // from now, while one that ended 5 days ago, or has no end date, gets 30 days from now.
        var baseDate = school.SubscriptionEndsAt.HasValue && school.SubscriptionEndsAt > DateTimeOffset.UtcNow
            ? school.SubscriptionEndsAt.Value
            : DateTimeOffset.UtcNow;
        var newEndsAt = baseDate.AddDays(30);

        school.SubscriptionEndsAt = newEndsAt;
        school.SubscriptionStatus = SubscriptionStatus.Active;
        invoice.PaidAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        // Called after the save so the new subscription state is stored before the school's epoch
        // changes.
        await _epochs.BumpSchoolAsync(school.Id);

        // The log and notification run after PaidAt is saved; if either throws, a rerun of the
        // same payload stops at the PaidAt check and does not repeat them.
        await _activityLogger.LogAsync(
            school.Id,
            "system@platform.example",
            "subscription.invoice_paid",
            $"Invoice {invoice.Reference} was paid. Subscription extends to {newEndsAt:dd MMM yyyy}",
            cancellationToken: cancellationToken);
        await _platformNotifier.NotifyAsync(
            "subscription.renewed",
            $"{school.Name} renewed their subscription",
            $"Subscription extended to {newEndsAt:dd MMM yyyy}.",
            relatedEntityId: school.Id,
            cancellationToken: cancellationToken);
    }
}
