using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using EvvoRix.Email;

namespace RennoRex.Jobs;

/// <summary>
/// Sends 24-hour payment reminders for pending subscription invoices.
/// Deletes expired onboarding requests that were never paid.
/// </summary>
public class OnboardingInvoiceReminderJob
{
    private readonly IApplicationDbContext _db;
    private readonly IEmailSender _email;
    private readonly IPlatformSmsService _sms;
    private readonly ILogger<OnboardingInvoiceReminderJob> _logger;

    public OnboardingInvoiceReminderJob(
        IApplicationDbContext db,
        IEmailSender email,
        IPlatformSmsService sms,
        ILogger<OnboardingInvoiceReminderJob> logger)
    {
        _db = db;
        _email = email;
        _sms = sms;
        _logger = logger;
    }

    /// <summary>
    /// Everything is saved in one SaveChanges at the end. If a send throws partway, no reminder
    /// stamps or deletions from this run are kept.
    /// </summary>
    public async Task RunAsync(CancellationToken cancellationToken = default)
    {
        var now = DateTimeOffset.UtcNow;
        // An invoice qualifies for a reminder once it expires within the next 24 hours. Already
        // expired invoices qualify too, so they get a reminder just before being deleted below.
        var reminderWindow = now.AddHours(24);

        // Get onboarding requests that have not been completed yet
        var pendingInvoices = await _db.SchoolOnboardingRequests
            .Where(o => o.CompletedAt == null)
            .ToListAsync(cancellationToken);

        foreach (var invoice in pendingInvoices)
        {
            // Check if invoice is paid
            if (invoice.PaidAt != null)
                continue;

            // Only send reminder if expiring in ~24 hours and not already sent
            if (invoice.ExpiresAt <= reminderWindow && invoice.LastReminderSentAt == null && 
                !string.IsNullOrWhiteSpace(invoice.InvoicePaymentUrl))
            {
                // Send reminder email
                var htmlBody = SchoolEmails.SubscriptionGraceHtml(
                    invoice.Name, 
                    (invoice.InvoiceAmountMinor ?? 0) / 100m, 
                    invoice.InvoiceDueAt ?? invoice.ExpiresAt, 
                    invoice.InvoicePaymentUrl!);

                // The email goes out before the reminder is stamped. A later failure in this run
                // can therefore resend the reminder next time.
                await _email.SendAsync(
                    invoice.AdminEmail,
                    toName: null,
                    subject: $"Payment reminder for {invoice.Name}",
                    htmlBody: htmlBody,
                    cancellationToken: cancellationToken);

                // Send SMS reminder if phone is available
                if (!string.IsNullOrWhiteSpace(invoice.AdminPhone))
                {
                    await _sms.SendAsync(
                        schoolId: null,
                        phone: new List<string> { invoice.AdminPhone },
                        message: $"Reminder: pay your Renvovex invoice: {invoice.InvoicePaymentUrl}",
                        messageType: "Onboarding Invoice Reminder",
                        cancellationToken: cancellationToken);
                }

                // Update reminder tracking
                invoice.LastReminderSentAt = now;
                // LastReminderSentAt being non-null is what prevents a second reminder.
                // ReminderCount therefore normally reaches only 1.
                invoice.ReminderCount += 1;
            }

            // Delete if expired and never paid
            if (invoice.PaidAt == null && invoice.ExpiresAt <= now)
            {
                _logger.LogInformation("Onboarding expired and will be deleted: {Id} - {Name}", invoice.Id, invoice.Name);
                // The same pass can both remind and delete an expired invoice.
                _db.SchoolOnboardingRequests.Remove(invoice);
            }
        }

        await _db.SaveChangesAsync(cancellationToken);
    }
}
