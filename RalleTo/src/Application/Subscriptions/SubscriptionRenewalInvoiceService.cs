/*
 * Decides whether a school needs a subscription renewal invoice and, if it does, creates it, logs
 * the activity and notifies the billing contacts. IssueIfNeededAsync returns null without creating
 * anything when the school is missing, is managed manually, already has an unpaid subscription
 * invoice, or has no price. The price is the school's override if one is set, otherwise the amount
 * of its active plan. The payment provider and trial length come from stored app settings, then
 * configuration, then built-in defaults. Once the invoice exists, one email goes to each billing
 * address and a single SMS goes to all billing phones.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Application.Invoices;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;


namespace RalleTo.Application.Subscriptions;

public class SubscriptionRenewalInvoiceService : ISubscriptionRenewalInvoiceService
{
    /// <summary>
    /// Actor name recorded on activity entries written by this automated process.
    /// </summary>
    private const string SystemActor = "system@renvovex.com";

    private readonly IApplicationDbContext _db;
    private readonly IInvoiceService _invoices;
    private readonly IEmailSender _email;
    private readonly IPlatformSmsService _sms;
    private readonly IConfiguration _configuration;
    private readonly IAppInformationService _appInfo;
    private readonly IActivityLogger _activityLogger;
    private readonly ILogger<SubscriptionRenewalInvoiceService> _logger;

    public SubscriptionRenewalInvoiceService(
        IApplicationDbContext db,
        IInvoiceService invoices,
        IEmailSender email,
        IPlatformSmsService sms,
        IConfiguration configuration,
        IAppInformationService appInfo,
        IActivityLogger activityLogger,
        ILogger<SubscriptionRenewalInvoiceService> logger)
    {
        _db = db;
        _invoices = invoices;
        _email = email;
        _sms = sms;
        _configuration = configuration;
        _appInfo = appInfo;
        _activityLogger = activityLogger;
        _logger = logger;
    }

    public async Task<Invoice?> IssueIfNeededAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
        {
            return null;
        }

        if (school.ManageSubscriptionManually)
        {
            _logger.LogInformation("Skipping invoice for school {SchoolId} ({SchoolName}) - ManageSubscriptionManually is set.", school.Id, school.Name);
            return null;
        }

        // Any unpaid subscription invoice blocks a new one, whatever its due date, so repeated
        // runs do not stack invoices.
        var hasOpenInvoice = await _db.Invoices.AnyAsync(
            i => i.SchoolId == schoolId
                && i.Type == InvoiceType.Subscription
                && i.PaidAt == null,
            cancellationToken);

        if (hasOpenInvoice)
        {
            _logger.LogInformation("Skipping invoice for school {SchoolId} ({SchoolName}) - an open subscription invoice already exists.", school.Id, school.Name);
            return null;
        }

        // The plan can be null when no plan row matches PlanId; the school can still be invoiced
        // if it has a price override.
        var planRow = await _db.Plans.AsNoTracking().FirstOrDefaultAsync(p => p.Id == school.PlanId, cancellationToken);

        decimal amountMajor;
        // Any non-null override wins, including zero: an override of 0 creates a GHS 0.00 invoice
        // even when the plan has a price.
        if (school.SubscriptionPriceOverrideMajor is { } overrideMajor)
        {
            amountMajor = overrideMajor;
        }
        else if (planRow is { IsActive: true } && planRow.AmountMajor != 0m)
        {
            amountMajor = planRow.AmountMajor;
        }
        else
        {
            // Reached when there is no override and the plan is missing, inactive or priced at
            // zero.
            _logger.LogWarning(
                "Skipping invoice for school {SchoolId} ({SchoolName}) - no price available (PlanId={PlanId}, plan found={PlanFound}). Set a plan or a price override to invoice this school.",
                school.Id, school.Name, school.PlanId, planRow is not null);
            return null;
        }

        // The stored setting takes precedence, then App:PlatformPaymentProvider, then "Paystack".
        var provider = await _appInfo.GetStringAsync("PlatformPaymentProvider", cancellationToken)
                       ?? _configuration["App:PlatformPaymentProvider"] ?? "Paystack";
        // If TrialDays is neither stored nor a valid integer in configuration, for example "abc",
        // the trial is 30 days.
        var trial = await _appInfo.GetIntAsync("TrialDays", cancellationToken)
                    ?? (int.TryParse(_configuration["App:TrialDays"], out var t) ? t : 30);
        // Uses the plan name, falls back to its code, and is null when no plan was found.
        var planCode = planRow?.Name ?? planRow?.Code;

        // The due date and payment URL used in the messages below come from the invoice returned
        // here.
        var invoice = await _invoices.CreateSubscriptionInvoiceAsync(school, trial, provider, amountMajor, planCode, cancellationToken);

        await _activityLogger.LogAsync(
            school.Id, SystemActor, "subscription.invoice_created",
            $"Invoice for GHS {amountMajor:0.00} created; due {invoice.DueAt:dd MMM yyyy}.",
            cancellationToken: cancellationToken);

        // Send email to billing recipient(s)
        var html = SchoolEmails.SubscriptionInvoiceHtml(school.Name, amountMajor, invoice.DueAt, invoice.PaymentUrl);
        // The same HTML body is sent as a separate email to each billing address; none is sent if
        // the list is empty.
        foreach (var billingEmail in school.GetBillingRecipientEmails())
        {
            await _email.SendAsync(
                toEmail: billingEmail,
                toName: null,
                subject: $"Subscription invoice for {school.Name}",
                htmlBody: html,
                cancellationToken: cancellationToken);
        }

        // Send SMS notification to billing recipient(s)
        var billingPhones = school.GetBillingRecipientPhones();
        // The SMS step is skipped when there are no billing phones; otherwise one call covers all
        // of them.
        if (billingPhones.Count > 0)
        {
            var smsMessage = $"Renvovex: Your subscription invoice for {school.Name} (GHS {amountMajor:0.00}) is due by {invoice.DueAt:dd MMM}. Pay: {invoice.PaymentUrl}";
            await _sms.SendAsync(school.Id, billingPhones, smsMessage, "Subscription Invoice Created", cancellationToken);
        }

        return invoice;
    }
}
