/*
 * Finds unpaid Hubtel commission invoices that are past due, sends billing contacts email and SMS
 * reminders, and moves schools still on Hubtel back to Paystack once the grace period has also run
 * out. RunAsync picks the action for each invoice and stamps reminder fields. NotifyAsync builds
 * the message text and sends it. All entity changes are saved in one call after the loop, and then
 * a worker health record is written.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RennoRex.Jobs;

/// <summary>
/// Reminds a school its commission invoice is unpaid (every 3 days) and,
/// once it is overdue past the subscription grace-day setting, switches the
/// school back to Automatic Payout (Paystack).
/// </summary>
public class HubtelCommissionEnforcementJob
{
    /// <summary>
    /// Actor name written on activity-log entries made by this job.
    /// </summary>
    private const string SystemActor = "system@platform.example";

    private readonly IApplicationDbContext _db;
    private readonly IEmailSender _email;
    private readonly IPlatformSmsService _sms;
    private readonly IConfiguration _configuration;
    private readonly IAppInformationService _appInfo;
    private readonly IActivityLogger _activityLogger;
    private readonly ILogger<HubtelCommissionEnforcementJob> _logger;

    public HubtelCommissionEnforcementJob(
        IApplicationDbContext db,
        IEmailSender email,
        IPlatformSmsService sms,
        IConfiguration configuration,
        IAppInformationService appInfo,
        IActivityLogger activityLogger,
        ILogger<HubtelCommissionEnforcementJob> logger)
    {
        _db = db;
        _email = email;
        _sms = sms;
        _configuration = configuration;
        _appInfo = appInfo;
        _activityLogger = activityLogger;
        _logger = logger;
    }

    /// <summary>
    /// Each invoice is handled inside its own try/catch, so one failure is logged and the loop
    /// moves on to the next invoice.
    /// </summary>
    public async Task RunAsync(CancellationToken cancellationToken)
    {
        // One timestamp is used for the query and for every grace and reminder comparison, so all
        // invoices in a run are judged against the same instant.
        var now = DateTimeOffset.UtcNow;
        // Re-use the subscription module's grace-day setting
        // rather than maintaining a parallel one.
        var graceDays = await SubscriptionGate.ResolveGraceDaysAsync(_appInfo, _configuration, cancellationToken);

        // School is included because its provider, name and billing contacts are read below;
        // invoices not yet due are excluded and receive nothing.
        var unpaid = await _db.Invoices
            .Include(i => i.School)
            .Where(i => i.Type == InvoiceType.HubtelCommission
                        && i.PaidAt == null
                        && i.SchoolId != null
                        && i.DueAt <= now)
            .ToListAsync(cancellationToken);

        foreach (var invoice in unpaid)
        {
            try
            {
                var school = invoice.School;
                // An invoice whose school did not load is skipped without any log entry.
                if (school is null) continue;

                // Overdue past the grace window -> revert to Paystack (Automatic Payout).
                if (now >= invoice.DueAt.AddDays(graceDays))
                {
                    // Example: with a due date of 1 March and 7 grace days, the switch happens on
                    // the first run on or after 8 March. Later runs find the provider is already
                    // Paystack and send nothing, so the overdue notice goes out once. An overdue
                    // invoice for a school not on Hubtel gets neither a reminder nor a notice.
                    if (school.PaymentProvider == PaymentProvider.Hubtel)
                    {
                        school.PaymentProvider = PaymentProvider.Paystack;
                        // Amount is stored in minor units, so 12345 is shown as GHS 123.45.
                        await _activityLogger.LogAsync(
                            school.Id, SystemActor, "hubtel_commission.provider_reverted",
                            $"Switched back to Automatic Payout (Paystack) - commission invoice of GHS {(decimal)invoice.Amount / 100:0.00} overdue since {invoice.DueAt:dd MMM yyyy}.",
                            cancellationToken: cancellationToken);
                        await NotifyAsync(school, invoice, isOverdueNotice: true, cancellationToken);
                    }
                    continue;
                }

                // Reminder every 3 days.
                if (invoice.LastReminderSentAt is null || invoice.LastReminderSentAt.Value <= now.AddDays(-3))
                {
                    // The stamps are set only after sending succeeds. If sending throws, they stay
                    // unchanged and the next run retries, which can resend emails that had already
                    // gone out.
                    await NotifyAsync(school, invoice, isOverdueNotice: false, cancellationToken);
                    invoice.LastReminderSentAt = now;
                    invoice.ReminderCount += 1;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed processing Hubtel commission invoice {InvoiceId}", invoice.Id);
            }
        }

        // A single save commits the provider switches and reminder stamps from every invoice
        // processed in this run.
        await _db.SaveChangesAsync(cancellationToken);
        // The run is recorded as healthy even if some invoices failed inside the loop.
        await WorkerHealthRecorder.RecordAsync(_db, nameof(HubtelCommissionEnforcementJob), true, null, cancellationToken);
    }

    /// <summary>
    /// Exceptions from email or SMS are not caught here and propagate to the per-invoice catch in
    /// RunAsync.
    /// </summary>
    private async Task NotifyAsync(School school, Invoice invoice, bool isOverdueNotice, CancellationToken ct)
    {
        var amountMajor = (decimal)invoice.Amount / 100m;
        var html = isOverdueNotice
            ? SchoolEmails.HubtelCommissionOverdueHtml(school.Name, amountMajor, invoice.DueAt, invoice.PaymentUrl)
            : SchoolEmails.HubtelCommissionInvoiceHtml(
                school.Name, amountMajor, DateOnly.FromDateTime(invoice.CreatedAt.UtcDateTime),
                DateOnly.FromDateTime(invoice.DueAt.UtcDateTime), invoice.DueAt, invoice.PaymentUrl);
        var subject = isOverdueNotice
            ? $"Consolidated Payment paused for {school.Name}"
            : $"Reminder: Hubtel commission invoice for {school.Name}";

        // Emails are sent one at a time, one per billing recipient.
        foreach (var to in school.GetBillingRecipientEmails())
            await _email.SendAsync(to, null, subject, html, ct);

        var phones = school.GetBillingRecipientPhones();
        // SMS is skipped when the school has no billing phone numbers.
        if (phones.Count > 0)
        {
            var text = isOverdueNotice
                ? $"Renvovex: {school.Name}'s Hubtel commission invoice is overdue - switched back to Automatic Payout. Pay to resume: {invoice.PaymentUrl}"
                : $"Renvovex: Reminder - Hubtel commission invoice for {school.Name} (GHS {amountMajor:0.00}) due {invoice.DueAt:dd MMM}. Pay: {invoice.PaymentUrl}";
            await _sms.SendAsync(school.Id, phones, text, isOverdueNotice ? "Hubtel Commission Overdue" : "Hubtel Commission Reminder", ct);
        }
    }
}
