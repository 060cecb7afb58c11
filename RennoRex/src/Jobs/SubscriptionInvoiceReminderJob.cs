/*
 * Sends billing reminders by email and SMS for unpaid subscription invoices in three passes. The
 * first covers schools whose subscription is still running, the second covers the grace period
 * after it ends, and the third sends a final ended notice. Each pass loads matching invoices,
 * decides from timestamps and counters on the invoice whether to send, and stamps those fields
 * after a successful send. The changes collect in the shared db context and are saved together at
 * the end of RunAsync, followed by a health record. A failure on one invoice is logged and the
 * loop moves on.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RennoRex.Jobs;

public class SubscriptionInvoiceReminderJob
{
    private readonly IApplicationDbContext _db;
    private readonly IEmailSender _email;
    private readonly IPlatformSmsService _sms;
    private readonly ILogger<SubscriptionInvoiceReminderJob> _logger;

    public SubscriptionInvoiceReminderJob(
        IApplicationDbContext db,
        IEmailSender email,
        IPlatformSmsService sms,
        ILogger<SubscriptionInvoiceReminderJob> logger)
    {
        _db = db;
        _email = email;
        _sms = sms;
        _logger = logger;
    }

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        // One instant is captured so every comparison and every stamp in all three passes uses the
        // same time.
        var now = DateTimeOffset.UtcNow;

        // Active reminders (at most one per day)
        var activeInvoices = await _db.Invoices
            .Include(i => i.School)
            .Where(i => i.PaidAt == null
                && i.SchoolId != null
                && i.Type == InvoiceType.Subscription
                && (i.School!.SubscriptionEndsAt == null
                    || i.School.SubscriptionEndsAt >= now)
                && i.CreatedAt <= now.AddDays(-1))
            .ToListAsync(cancellationToken);

        // The invoices here are unpaid subscription invoices with a school whose subscription has
        // no end date or has not ended yet. They must also be at least one day old.
        foreach (var invoice in activeInvoices)
        {
            try
            {
                // This skips the invoice if it was reminded within the last 24 hours. A reminder
                // stamped 20 hours ago is skipped, and one stamped 25 hours ago is sent again.
                if (invoice.LastReminderSentAt is { } last &&
                    last > now.AddDays(-1)) continue;

                await SendInvoiceReminderAsync(invoice, isCancellationFlow: false, cancellationToken);
                // The stamp and counter change only after the send returns. If the send throws,
                // they stay unchanged and the invoice is tried again on the next run.
                invoice.LastReminderSentAt = now;
                invoice.ReminderCount += 1;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed sending active reminder for invoice {InvoiceId}", invoice.Id);
            }
        }

        // Cancellation grace period reminders (every 3 days while overdue)
        var overdueInvoices = await _db.Invoices
            .Include(i => i.School)
            .Where(i => i.PaidAt == null
                && i.SchoolId != null
                && i.Type == InvoiceType.Subscription
                && i.School!.SubscriptionEndsAt != null
                && i.School.SubscriptionEndsAt < now)
            .ToListAsync(cancellationToken);

        // These invoices belong to schools whose subscription end date is already in the past.
        foreach (var invoice in overdueInvoices)
        {
            try
            {
                var endsAt = invoice.School!.SubscriptionEndsAt!.Value;
                // The grace length is read from the AppInformation row first, as long as it is
                // non-empty and parses as an int. Otherwise it comes from the App__GracePeriodDays
                // environment variable, and failing that it is 7.
                var graceDays = await _db.AppInformation
                    .Where(a => a.Key == "GracePeriodDays")
                    .Select(a => a.Value)
                    .FirstOrDefaultAsync(cancellationToken) is 
                    {
                        Length: > 0
                    } storedText && int.TryParse(storedText, out var storedDays)
                        ? storedDays
                        : int.TryParse(Environment.GetEnvironmentVariable("App__GracePeriodDays"), out var envDays)
                            ? envDays
                            : 7;

                // A stored or configured value of zero or less falls back to 7 days.
                if (graceDays <= 0) graceDays = 7;
                
                // Reminders are spaced three days apart. A 7-day grace allows 7 / 3 = 2 reminders,
                // while a 2-day grace allows 0, so no grace reminder is ever sent.
                var totalReminders = Math.Max(0, graceDays / 3);

                if (invoice.CancelReminderCount >= totalReminders) continue;

                // The nth reminder becomes due 3 × n days after the end. With count 0 it is due on
                // day 3, and with count 1 on day 6.
                var nextReminderAt = endsAt.AddDays(3 * (invoice.CancelReminderCount + 1));
                if (now < nextReminderAt) continue;

                // This keeps sends at least three days apart even if the counter schedule says one
                // is due.
                if (invoice.LastCancelReminderSentAt is { } last &&
                    last > now.AddDays(-3)) continue;

                // Sends are limited to the grace window. With 7 days, the day 3 and day 6
                // reminders both fall inside it.
                if (now <= endsAt.AddDays(graceDays))
                {
                    await SendInvoiceReminderAsync(invoice, isCancellationFlow: true, cancellationToken);
                    invoice.LastCancelReminderSentAt = now;
                    invoice.CancelReminderCount += 1;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed sending grace reminder for invoice {InvoiceId}", invoice.Id);
            }
        }

        // Ended notices (grace period passed)
        var endedInvoices = await _db.Invoices
            .Include(i => i.School)
            .Where(i => i.PaidAt == null
                && i.SchoolId != null
                && i.Type == InvoiceType.Subscription
                && i.School!.SubscriptionEndsAt != null)
            .ToListAsync(cancellationToken);

        // This list also includes schools still inside their grace period. Those are filtered out
        // below once the grace end is computed.
        foreach (var invoice in endedInvoices)
        {
            try
            {
                var endsAt = invoice.School!.SubscriptionEndsAt!.Value;
                var graceDays = await _db.AppInformation
                    .Where(a => a.Key == "GracePeriodDays")
                    .Select(a => a.Value)
                    .FirstOrDefaultAsync(cancellationToken) is 
                    {
                        Length: > 0
                    } storedText && int.TryParse(storedText, out var storedDays)
                        ? storedDays
                        : int.TryParse(Environment.GetEnvironmentVariable("App__GracePeriodDays"), out var envDays)
                            ? envDays
                            : 7;

                if (graceDays <= 0) graceDays = 7;
                var graceEnd = endsAt.AddDays(graceDays);
                if (now < graceEnd) continue;

                // The ended notice goes out only once per invoice.
                if (invoice.EndedNoticeSentAt is not null) continue;

                await SendEndedNoticeAsync(invoice, cancellationToken);
                invoice.EndedNoticeSentAt = now;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed sending ended notice for invoice {InvoiceId}", invoice.Id);
            }
        }

        // Nothing is written to the database until this point, so all stamps and counters from the
        // three passes are saved in one call.
        await _db.SaveChangesAsync(cancellationToken);
        await WorkerHealthRecorder.RecordAsync(_db, nameof(SubscriptionInvoiceReminderJob), true, cancellationToken: cancellationToken);
    }

    private async Task SendInvoiceReminderAsync(Invoice invoice, bool isCancellationFlow, CancellationToken ct)
    {
        // The school is loaded by id again here. FirstAsync throws if it is missing, and the
        // caller's catch logs that error.
        var school = await _db.Schools.FirstAsync(s => s.Id == invoice.SchoolId, ct);

        // Amount is divided by 100 before it is passed on, so a stored 2500 becomes 25.00.
        var emailHtml = isCancellationFlow
            ? SchoolEmails.SubscriptionGraceHtml(school.Name, (decimal)invoice.Amount / 100m, invoice.DueAt, invoice.PaymentUrl)
            : SchoolEmails.SubscriptionInvoiceHtml(school.Name, (decimal)invoice.Amount / 100m, invoice.DueAt, invoice.PaymentUrl);

        var emailSubject = isCancellationFlow
            ? $"Subscription overdue for {school.Name}"
            : $"Reminder: Subscription invoice for {school.Name}";

        // One email is sent per billing recipient, all with the same subject and body.
        foreach (var email in school.GetBillingRecipientEmails())
            await _email.SendAsync(email, null, emailSubject, emailHtml, ct);

        var phones = school.GetBillingRecipientPhones();
        // A single SMS call covers every billing phone, and it is skipped entirely when there are
        // none.
        if (phones.Count > 0)
        {
            var message = isCancellationFlow
                ? $"Renvovex: Your subscription for {school.Name} is overdue. Pay by {invoice.DueAt:dd MMM}. {invoice.PaymentUrl}"
                : $"Renvovex: Reminder - subscription invoice for {school.Name}. Due {invoice.DueAt:dd MMM}. {invoice.PaymentUrl}";
            await _sms.SendAsync(school.Id, phones, message, "Subscription Invoice Reminder", ct);
        }
    }

    /// <summary>
    /// This mirrors SendInvoiceReminderAsync but uses the ended template and a fixed subject.
    /// </summary>
    private async Task SendEndedNoticeAsync(Invoice invoice, CancellationToken ct)
    {
        var school = await _db.Schools.FirstAsync(s => s.Id == invoice.SchoolId, ct);

        var emailHtml = SchoolEmails.SubscriptionEndedHtml(school.Name, (decimal)invoice.Amount / 100m, invoice.DueAt, invoice.PaymentUrl);

        foreach (var email in school.GetBillingRecipientEmails())
            await _email.SendAsync(email, null, $"Subscription ended for {school.Name}", emailHtml, ct);

        var phones = school.GetBillingRecipientPhones();
        if (phones.Count > 0)
        {
            // The SMS carries only the school name and payment link, with no amount or date.
            var message = $"Renvovex: {school.Name} subscription ended. Renew to restore access: {invoice.PaymentUrl}";
            await _sms.SendAsync(school.Id, phones, message, "Subscription Ended Notice", ct);
        }
    }
}
