using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Assess;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Application.Slugs;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RennoRex.Jobs;

/// <summary>
/// The Assess billing rules:
///  - an organisation waiting on its first payment lapses once its invoice falls due unpaid;
///  - a platform-billed plan with auto-renewal on gets a renewal invoice a few days before
///    its term ends;
///  - a trial or paid period that is ending or has ended gets its notices, and the office
///    can still sign in to choose a plan;
///  - a seat pack close to expiry with seats left gets a warning.
/// </summary>
public class AssessBillingJob(
    IApplicationDbContext db,
    IEmailSender email,
    IPlatformSmsService sms,
    ISlugService slugs,
    IConfiguration config,
    IAssessBillingService billing,
    ILogger<AssessBillingJob> logger)
{
    /// <summary>
    /// The steps run in this order: renewal invoices are issued before the ending-period notices,
    /// so a notice sent on the same run can find the new open invoice and link to its payment page.
    /// </summary>
    public async Task RunAsync(CancellationToken cancellationToken = default)
    {
        await HandleUnpaidInvoicesAsync(cancellationToken);
        await HandleRenewalsAsync(cancellationToken);
        await HandleEndingPeriodsAsync(cancellationToken);
        await HandleExpiringSeatPacksAsync(cancellationToken);
    }

    /// <summary>
    /// A bought pack's unused seats expire. We warn the office as it runs out of window —
    /// 14 days ahead, then 3 — so nobody loses seats they paid for by accident. It only nudges.
    /// </summary>
    private async Task HandleExpiringSeatPacksAsync(CancellationToken cancellationToken)
    {
        var now = DateTimeOffset.UtcNow;
        // The window runs from just after now up to 14 days ahead. Packs with no seats left, or
        // already expired, are never warned.
        var packs = await db.AssessSeatPackPurchases
            .Where(p => p.SeatsRemaining > 0 && p.ExpiresAt > now && p.ExpiresAt <= now.AddDays(14))
            .ToListAsync(cancellationToken);

        // A missing base URL falls back to a fixed host. The trailing slash is trimmed so the path
        // is not doubled.
        var billingUrl = (config["App:AssessAppBaseUrl"] ?? "https://assess.example")
            .TrimEnd('/') + "/app/billing?tab=seats";

        foreach (var pack in packs)
        {
            // ExpiryNoticeDays stores the last threshold warned at, and a smaller value means a
            // later notice. For example, a pack with 10 days left gets threshold 14 and is skipped
            // once 14 is stored. At 2 days left the threshold is 3, and since 14 > 3 the notice is
            // sent and 3 is stored. A pack first seen with 3 days or fewer only ever gets the
            // 3-day notice.
            var threshold = pack.ExpiresAt - now <= TimeSpan.FromDays(3) ? 3 : 14;
            if (pack.ExpiryNoticeDays is { } sent && sent <= threshold)
                continue;

            var org = await db.AssessOrganizations.FirstOrDefaultAsync(o => o.Id == pack.OrganizationId, cancellationToken);
            if (org is null || org.Status != AssessOrganizationStatus.Approved)
                continue;

            var access = await AssessAccessState.EvaluateAsync(db, org, now, cancellationToken);
            var seatsLeft = pack.SeatsRemaining;
            // The headline uses a short day-month date, while the body uses the full date. N0 adds
            // thousands separators, so 1500 seats reads "1,500".
            var headline = $"{seatsLeft:N0} seat pack {(seatsLeft == 1 ? "seat expires" : "seats expire")} on {pack.ExpiresAt:dd MMM}";
            var body = $"your {pack.PackName} seat pack still has {seatsLeft:N0} "
                       + (seatsLeft == 1 ? "seat" : "seats") + " that expire on "
                       + $"{pack.ExpiresAt:dd MMM yyyy}. Unused seats are not refunded or carried over."
                       + (access.State == AssessAccessLevel.Pack
                           ? " Your plan has ended, so your access ends then too unless you choose a plan or buy another pack."
                           : " Use them before then, or buy another pack.");

            // Only a null ContactEmail falls back to the earliest-created active Owner or
            // OfficeAdmin. If none exists, no email is sent, but the SMS and the marker still go
            // ahead.
            var officeEmail = org.ContactEmail
                              ?? await db.AssessOrgUsers
                                  .Where(u => u.OrganizationId == org.Id && u.IsActive
                                              && (u.Role == AssessOrgRole.Owner || u.Role == AssessOrgRole.Admin))
                                  .OrderBy(u => u.CreatedAt)
                                  .Select(u => u.Email)
                                  .FirstOrDefaultAsync(cancellationToken);

            if (!string.IsNullOrWhiteSpace(officeEmail))
                await email.SendAsync(officeEmail, org.ContactName, headline,
                    AssessEmails.BillingNoticeHtml(org.Name, headline, body, billingUrl, "Open seat packs"),
                    cancellationToken, null);

            if (AssessPhone.CanSms(org.ContactPhone))
                await sms.SendAsync(null, [org.ContactPhone!], $"Renvovex Assess: {headline}. {billingUrl}",
                    "Assess Seat Pack Expiry", cancellationToken);

            // The marker is saved only after both sends. If a send throws first, the same notice
            // goes out again on the next run.
            pack.ExpiryNoticeDays = threshold;
            await db.SaveChangesAsync(cancellationToken);
        }
    }

    /// <summary>An Active, platform-billed org on auto-renewal gets its next-term invoice a few
    /// days before its term ends. The billing service decides whether one is still needed.</summary>
    private async Task HandleRenewalsAsync(CancellationToken cancellationToken)
    {
        // There is no lower bound, so terms that have already passed their end but are still
        // Active with status Active are picked up too. Whether an invoice is needed is left to the
        // billing service.
        var horizon = DateTimeOffset.UtcNow.AddDays(3);
        var due = await db.AssessOrganizations
            .Where(o => o.Status == AssessOrganizationStatus.Approved && o.AutoRenew
                        && o.BillingSource == AssessBillingSource.AssessSubscription
                        && o.SubscriptionStatus == AssessSubscriptionStatus.Active
                        && o.PeriodEndsAt != null && o.PeriodEndsAt <= horizon)
            .Select(o => o.Id)
            .ToListAsync(cancellationToken);

        foreach (var id in due)
        {
            try
            {
                // Each org is tried on its own, so one failed renewal is logged and the rest are
                // still processed.
                await billing.IssueRenewalIfNeededAsync(id, cancellationToken);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed issuing the Assess renewal invoice for organisation {OrganisationId}", id);
            }
        }
    }

    /// <summary>An organisation waiting on payment lapses when its latest unpaid invoice falls
    /// due (or it has none left open); a day before that the office gets one nudge to pay.</summary>
    private async Task HandleUnpaidInvoicesAsync(CancellationToken cancellationToken)
    {
        var now = DateTimeOffset.UtcNow;
        var activeOrgs = await db.AssessOrganizations
            .Where(o => o.Status == AssessOrganizationStatus.AwaitingPayment)
            .ToListAsync(cancellationToken);

        foreach (var org in activeOrgs)
        {
            var latestInvoice = await db.Invoices.AsTracking()
                .Where(i => i.AssessOrganizationId == org.Id && i.PaidAt == null)
                .OrderByDescending(i => i.CreatedAt)
                .FirstOrDefaultAsync(cancellationToken);

            // An org with no unpaid invoice at all also lapses. The new status is saved before the
            // slug is released, so the lapse stays recorded even if the release throws.
            if (latestInvoice is null || latestInvoice.DueAt <= now)
            {
                // Rejected is not Approved or AwaitingPayment, so a lapsed org drops out of every
                // later step of this job.
                logger.LogInformation("Assess invoice unpaid, releasing organisation {Id} {Name}", org.Id, org.Name);
                org.Status = AssessOrganizationStatus.Rejected;
                org.ReviewNote = "Invoice not paid in time.";
                org.UpdatedAt = now;
                await db.SaveChangesAsync(cancellationToken);
                // Lapsing gives back the slug the organisation was holding.
                await slugs.ReleaseAsync(TenantSlugKind.AssessOrganization, org.Id, cancellationToken);

                if (!string.IsNullOrWhiteSpace(org.ContactEmail))
                    await email.SendAsync(org.ContactEmail, org.ContactName,
                        "Your Renvovex Assess invoice lapsed",
                        AssessEmails.InvoiceLapsedHtml(org.Name, org.ContactName ?? "there"), cancellationToken);

                continue;
            }

            // The reminder goes out at most once per invoice, because LastReminderSentAt must
            // still be null. It is sent from 24 hours before the due time.
            if (latestInvoice.LastReminderSentAt is null
                && latestInvoice.DueAt <= now.AddHours(24)
                && !string.IsNullOrWhiteSpace(org.ContactEmail))
            {
                await email.SendAsync(org.ContactEmail, org.ContactName,
                    "Your Renvovex Assess invoice is due tomorrow",
                    AssessEmails.BillingNoticeHtml(org.Name, "Your invoice is due tomorrow",
                        "pay by tomorrow to set up your account. After that the invoice lapses.",
                        latestInvoice.PaymentUrl, "Pay invoice"),
                    cancellationToken);

                // Phoned as well as emailed — a heads-up that the account is about to
                // switch off is the one message that must actually reach them, and an
                // unchecked office mailbox is not that.
                if (AssessPhone.CanSms(org.ContactPhone))
                    await sms.SendAsync(null, [org.ContactPhone!],
                        $"Reminder: pay your Renvovex Assess invoice: {latestInvoice.PaymentUrl}",
                        "Assess Invoice Reminder", cancellationToken);

                latestInvoice.LastReminderSentAt = now;
                latestInvoice.ReminderCount += 1;
                await db.SaveChangesAsync(cancellationToken);
            }
        }
    }

    /// <summary>A platform-billed org on trial or a paid period is told when its period is
    /// ending — heads-up, then "your X has ended", then "paused". The sent marker only ever
    /// moves forwards, so a second run never sends the same notice twice.</summary>
    private async Task HandleEndingPeriodsAsync(CancellationToken cancellationToken)
    {
        var now = DateTimeOffset.UtcNow;
        var billingUrl = (config["App:AssessAppBaseUrl"] ?? "https://assess.example").TrimEnd('/')
                         + "/app/billing";

        var orgs = await db.AssessOrganizations
            .Where(o => o.Status == AssessOrganizationStatus.Approved && o.BillingSource == AssessBillingSource.AssessSubscription)
            .ToListAsync(cancellationToken);

        foreach (var org in orgs)
        {
            var access = await AssessAccessState.EvaluateAsync(db, org, now, cancellationToken);
            // Only a subscription in Active status uses PeriodEndsAt. Every other status, trial
            // included, is measured against TrialEndsAt.
            var ends = org.SubscriptionStatus == AssessSubscriptionStatus.Active
                ? org.PeriodEndsAt
                : org.TrialEndsAt;
            if (ends is null) continue;

            // The access state is checked before the days left. A Locked or Grace org gets its
            // notice whatever its end date. A Pack org gets no period notice here,
            // because its seat packs carry their own warnings.
            string? notice = access.State switch
            {
                AssessAccessLevel.Locked => "locked",
                AssessAccessLevel.Pack => null,
                AssessAccessLevel.Grace => "grace",
                _ when ends.Value - now <= TimeSpan.FromDays(3) => "ending",
                _ => null,
            };
            // Rank keeps BillingNoticeSent moving forwards only. A null or unknown marker ranks 0.
            // With "grace" (2) stored, a later "ending" (1) is skipped, while "locked" (3) still
            // goes out.
            if (notice is null || Rank(notice) <= Rank(org.BillingNoticeSent)) continue;

            var lead = org.SubscriptionStatus == AssessSubscriptionStatus.Trial ? "free trial" : "plan";
            (var subject, var body) = notice switch
            {
                "ending" => ($"Your {lead} ends on {ends:dd MMM}",
                    $"your Renvovex Assess {lead} ends on {ends:dd MMM yyyy}. "
                    + "Choose a plan before then so nothing stops."),
                "grace" => ($"Your {lead} has ended",
                    $"your Renvovex Assess {lead} ended on {ends:dd MMM yyyy}. "
                    + "Everything still works for 3 more days. Choose a plan to keep going."),
                _ => ("Renvovex Assess is paused",
                    $"your Renvovex Assess {lead} ended on {ends:dd MMM yyyy} and the "
                    + "3 days of grace are over. You can still sign in to choose a plan, "
                    + "and everything comes back the moment you pay."),
            };

            // An open invoice is pointed at by its payment link; otherwise the notice
            // points at the plan page.
            var invoice = await db.Invoices.AsNoTracking()
                .Where(i => i.AssessOrganizationId == org.Id && i.PaidAt == null)
                .OrderByDescending(i => i.CreatedAt)
                .FirstOrDefaultAsync(cancellationToken);
            // An open invoice whose PaymentUrl is empty still links to the billing page, but the
            // action label stays "Pay invoice".
            var url = string.IsNullOrEmpty(invoice?.PaymentUrl) ? billingUrl : invoice.PaymentUrl;
            var action = invoice is null ? "Choose a plan" : "Pay invoice";

            // Unlike the seat-pack path, a blank or whitespace ContactEmail also falls back to the
            // earliest active Owner or OfficeAdmin.
            var contactEmail = org.ContactEmail;
            if (string.IsNullOrWhiteSpace(contactEmail))
                contactEmail = await db.AssessOrgUsers
                    .Where(u => u.OrganizationId == org.Id && u.IsActive
                                && (u.Role == AssessOrgRole.Owner || u.Role == AssessOrgRole.Admin))
                    .OrderBy(u => u.CreatedAt)
                    .Select(u => u.Email)
                    .FirstOrDefaultAsync(cancellationToken);

            if (!string.IsNullOrWhiteSpace(contactEmail))
                await email.SendAsync(contactEmail, org.ContactName, subject,
                    AssessEmails.BillingNoticeHtml(org.Name, subject, body, url, action),
                    cancellationToken);

            if (AssessPhone.CanSms(org.ContactPhone))
                await sms.SendAsync(null, [org.ContactPhone!], $"{subject}. {(invoice is null ? "Choose a plan" : "Pay")}: {url}",
                    "Assess Billing Notice", cancellationToken);

            org.BillingNoticeSent = notice;
            await db.SaveChangesAsync(cancellationToken);
        }
    }

    private static int Rank(string? notice) => notice switch
    {
        "ending" => 1,
        "grace" => 2,
        "locked" => 3,
        _ => 0,
    };
}
