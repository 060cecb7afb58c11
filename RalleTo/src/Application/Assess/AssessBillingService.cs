using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Common;
using RalleTo.Application.Invoices;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Assess;

public partial class AssessBillingService : IAssessBillingService
{
    private static readonly TimeSpan InvoiceTerm = TimeSpan.FromDays(3);
    private readonly IApplicationDbContext _db;
    private readonly IAssessPlanService _plans;
    private readonly IInvoiceService _invoices;
    private readonly IAppInformationService _appInfo;
    private readonly IEmailSender _email;
    private readonly IPlatformSmsService _sms;
    private readonly AssessFirstAdminProvisioner _provisioner;
    private readonly IConfiguration _config;

    public AssessBillingService(
        IApplicationDbContext db,
        IAssessPlanService plans,
        IInvoiceService invoices,
        IAppInformationService appInfo,
        IEmailSender email,
        IPlatformSmsService sms,
        AssessFirstAdminProvisioner provisioner,
        IConfiguration config)
    {
        _db = db;
        _plans = plans;
        _invoices = invoices;
        _appInfo = appInfo;
        _email = email;
        _sms = sms;
        _provisioner = provisioner;
        _config = config;
    }

    public async Task<AssessBillingDto> GetAsync(Guid organizationId, CancellationToken cancellationToken = default)
    {
        var org = await _db.AssessOrganizations.AsNoTracking()
            .Include(o => o.AssessPlan)
            .FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);
        if (org is null)
        {
            // Callers get null for an unknown organisation despite the non-nullable return type.
            return null!;
        }

        // Access is evaluated with its own clock reading. The pack query below uses a separate
        // now.
        var access = await AssessAccessState.EvaluateAsync(_db, org, DateTimeOffset.UtcNow, cancellationToken);
        var now = DateTimeOffset.UtcNow;
        // Only unexpired packs count. PackSeatsLeft is 0 and PackEndsAt is null when there are
        // none.
        var packs = await _db.AssessSeatPackPurchases.AsNoTracking()
            .Where(p => p.OrganizationId == organizationId && p.ExpiresAt > now)
            .Select(p => new { p.SeatsRemaining, p.ExpiresAt })
            .ToListAsync(cancellationToken);

        var pricing = await _plans.GetPublicPricingAsync(cancellationToken);

        // The renewal owes one figure, in one currency: the override if there is one, otherwise the table price.
        var renewal = org.SubscriptionStatus == AssessSubscriptionStatus.Active
            && org.AssessPlan is not null
            && org.BillingSource == AssessBillingSource.AssessSubscription
            ? RenewalPrice(org, org.AssessPlan)
            : null;

        return new AssessBillingDto
        {
            Access = access.State.ToString(),
            SubscriptionStatus = org.SubscriptionStatus.ToString(),
            TrialEndsAt = access.TrialEndsAt,
            PeriodEndsAt = access.PeriodEndsAt,
            GraceEndsAt = access.GraceEndsAt,
            PackSeatsLeft = packs.Sum(p => p.SeatsRemaining),
            PackEndsAt = packs.Count == 0 ? null : packs.Max(p => p.ExpiresAt),
            PlanName = org.AssessPlan?.Name,
            PlanCode = org.AssessPlan?.Code,
            Cycle = org.BillingCycle?.ToString(),
            PreferredPlanCode = org.PreferredPlanCode,
            BilledBySchool = org.BillingSource == AssessBillingSource.SchoolEnterprisePlan,
            AutoRenew = org.AutoRenew,
            RenewalAmountMajor = renewal?.Amount,
            Currency = AssessPlanPricing.WantedCurrency(org),
            RenewalCurrency = renewal?.Currency ?? AssessPlanPricing.WantedCurrency(org),
            Pricing = pricing,
            CurrentPlan = org.AssessPlan is null ? null : AssessPlanService.MapPublicPlan(org.AssessPlan),
            OpenInvoice = await FindOpenInvoiceAsync(organizationId, null, null, cancellationToken),
        };
    }

    public async Task<AssessInvoiceHistoryDto> InvoicesAsync(Guid organizationId, bool ai, int page, int pageSize,
        CancellationToken cancellationToken = default)
    {
        // A page below 1 becomes 1, and the page size is kept between 1 and 50. A request for page
        // 0 with size 200 returns page 1 with 50 rows.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 50);

        var baseQuery = _db.Invoices.AsNoTracking()
            .Where(i => i.AssessOrganizationId == organizationId
                        && (ai ? i.AssessAiPackId != null : i.AssessAiPackId == null && i.AssessSmsCredits == null));

        var totalCount = await baseQuery.CountAsync(cancellationToken);
        var rows = await baseQuery.OrderByDescending(i => i.CreatedAt)
            .Skip((page - 1) * pageSize).Take(pageSize)
            .ToListAsync(cancellationToken);

        // Subscription invoices carry a plan id; resolve the names in one query so the table can say which plan.
        var planIds = rows.Where(r => r.AssessPlanId.HasValue).Select(r => r.AssessPlanId!.Value).Distinct().ToList();
        var planNames = await _db.AssessPlans.AsNoTracking()
            .Where(p => planIds.Contains(p.Id))
            .ToDictionaryAsync(p => p.Id, p => p.Name, cancellationToken);

        var now = DateTimeOffset.UtcNow;
        return new AssessInvoiceHistoryDto
        {
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount,
            Items = rows.Select(i => new AssessInvoiceHistoryItemDto
            {
                Id = i.Id,
                Reference = i.Reference,
                Description = !ai && i.AssessSeatPackId is not null
                    ? $"{i.AssessSeatPackSeats ?? 0:N0} candidate seats (seat pack)"
                    : ai
                        ? $"{i.AssessAiCredits ?? 0:N0} AI credits"
                        : $"{(i.AssessPlanId is Guid pid && planNames.TryGetValue(pid, out var pn) ? pn : "Renvovex Assess")} ({(i.AssessCycle ?? "Monthly").ToLowerInvariant()})",
                AmountMajor = i.Provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase) ? i.Amount / 100m : i.Amount,
                Currency = i.Currency,
                Status = i.PaidAt is not null ? "Paid" : i.DueAt < now ? "Overdue" : "Unpaid",
                CreatedAt = i.CreatedAt,
                DueAt = i.DueAt,
                PaidAt = i.PaidAt,
                PaymentUrl = i.PaidAt is null ? i.PaymentUrl : null
            }).ToList()
        };
    }

    public async Task<Result<AssessInvoiceDto>> SubscribeAsync(Guid organizationId, string planCode, string cycle,
        CancellationToken cancellationToken = default)
    {
        var org = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);
        if (org is null || org.Status != AssessOrganizationStatus.Approved)
        {
            return Result<AssessInvoiceDto>.Failure("Organisation not found.");
        }
        if (org.BillingSource == AssessBillingSource.SchoolEnterprisePlan)
        {
            return Result<AssessInvoiceDto>.Failure("Renvovex Assess is included in your school's plan, so there is nothing to buy.");
        }

        // Plan codes are compared trimmed and lower-case, so stored codes must be lower-case to
        // match.
        var code = planCode.Trim().ToLowerInvariant();
        var plan = await _db.AssessPlans.AsNoTracking()
            .FirstOrDefaultAsync(p => p.Code == code && p.IsActive && p.IsPublic, cancellationToken);
        // Only active, public, paid plans can be bought here. Custom plans get a separate message.
        if (plan is null || plan.Kind != AssessPlanKind.Paid)
        {
            return Result<AssessInvoiceDto>.Failure(
                plan?.Kind == AssessPlanKind.Custom
                    ? "That plan is arranged with our team. Contact us and we will set it up."
                    : "That plan is not available.");
        }

        // An open invoice for the same plan and cycle is returned rather than issuing a second one that could also be paid.
        var existing = await FindOpenInvoiceAsync(organizationId, plan.Id, cycle, cancellationToken);
        if (existing is not null)
        {
            return Result<AssessInvoiceDto>.Success(existing);
        }

        // Missing contact details are taken from the first active admin.
        var admin = await _db.AssessOrgUsers.AsNoTracking()
            .Where(u => u.OrganizationId == organizationId && u.IsActive && (u.Role == AssessOrgRole.Admin || u.Role == AssessOrgRole.Owner))
            .OrderBy(u => u.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);
        // ??= keeps any existing contact value, so only the gaps are filled from the admin.
        org.ContactEmail ??= admin?.Email;
        org.ContactName ??= admin?.Name;
        org.ContactPhone ??= admin?.Phone;

        // The contact fields are set on the tracked entity but are not saved in this method.
        return await IssueInvoiceAsync(org, plan, cycle, null, activatesOnPayment: false, cancellationToken);
    }

    /// <summary>Bills an organisation for a plan, in the currency the organisation belongs to.</summary>
    /// <param name="renewsFrom">Set when this is a renewal: the date the new period starts, shown in the email.</param>
    public async Task<Result<AssessInvoiceDto>> IssueInvoiceAsync(AssessOrganization organization, AssessPlan plan,
        string cycle, decimal? amountOverrideMajor, bool activatesOnPayment, CancellationToken cancellationToken = default,
        DateTimeOffset? dueAt = default, DateTimeOffset? renewsFrom = default, string? currencyOverride = null)
    {
        // Enum.Parse throws on a cycle name it does not know. It matches case-sensitively, so
        // "annual" in lower case throws too.
        var annual = Enum.Parse<AssessBillingCycle>(cycle) == AssessBillingCycle.Annual;
        var (schedule, tableAmount) = AssessPlanPricing.PriceFor(organization, plan, annual);

        // A manually priced organisation is paid in the currency it was quoted in, which is not necessarily the
        // table currency: a school on EUR 500/yr is billed EUR, not GHS 500.
        var (amount, currency) = amountOverrideMajor.HasValue
            ? (amountOverrideMajor, currencyOverride ?? AssessPlanPricing.OverrideCurrency(organization))
            : (tableAmount, currencyOverride ?? schedule);
        // Zero, a negative amount, or a missing amount, such as a plan with no annual price, is
        // refused before any provider call.
        if (amount is null or <= 0)
        {
            return Result<AssessInvoiceDto>.Failure(annual && !amountOverrideMajor.HasValue
                ? $"{plan.Name} has no annual price. Pick monthly or enter an amount."
                : $"{plan.Name} has no price. Enter the amount to invoice.");
        }

        var contactEmail = organization.ContactEmail;
        if (string.IsNullOrWhiteSpace(contactEmail))
        {
            return Result<AssessInvoiceDto>.Failure("There is no email to send the invoice to.");
        }

        // The stored app setting is read first, then configuration, then Paystack as the default.
        var provider = await _appInfo.GetStringAsync("PlatformPaymentProvider", cancellationToken)
                      ?? _config["App:PlatformPaymentProvider"] ?? "Paystack";
        // Currencies other than GHS are always billed through Paystack.
        if (currency != "GHS")
        {
            provider = "Paystack";
        }

        // By default the invoice is due three days from now. Renewals pass their own due date.
        var due = dueAt ?? DateTimeOffset.UtcNow.Add(InvoiceTerm);
        Invoice invoice;
        try
        {
            invoice = await _invoices.CreateAssessInvoiceAsync(organization, plan.Id, plan.Name, cycle, provider,
                amount.Value, contactEmail, organization.ContactPhone, organization.ContactName ?? organization.Name, due, cancellationToken,
                currency);
        }
        catch (HttpRequestException)
        {
            // An unreachable provider is reported as a failure instead of escaping as an exception.
            return Result<AssessInvoiceDto>.Failure("We could not reach the payment provider to create the invoice. Please try again.");
        }

        var dto = ToDto(invoice, plan.Name, plan.Code, cycle);
        var amountText = $"{dto.Currency} {dto.AmountMajor:N2}";

        // The email and SMS are sent after the invoice exists. If sending throws, the invoice is
        // left in place with no Success result returned.
        await _email.SendAsync(contactEmail, organization.ContactName,
            renewsFrom is null ? $"Renvovex Assess invoice for {organization.Name}" : $"Renew Renvovex Assess for {organization.Name}",
            AssessEmails.InvoiceHtml(organization.Name, plan.Name, cycle, amountText, due, dto.PaymentUrl, activatesOnPayment, renewsFrom),
            cancellationToken: cancellationToken);

        // The invoice is also texted to the organisation's contact phone when it can take SMS.
        if (AssessPhone.CanSms(organization.ContactPhone))
        {
            await _sms.SendAsync(null, new List<string> { organization.ContactPhone! },
                renewsFrom is null
                    ? $"Renvovex Assess invoice for {organization.Name}: {amountText}, pay by {due:dd MMM} at {dto.PaymentUrl}"
                    : $"Renvovex Assess for {organization.Name} renews on {renewsFrom:dd MMM}. Invoice {amountText}, pay by {due:dd MMM}: {dto.PaymentUrl}",
                renewsFrom is null ? "Assess Invoice" : "Assess Renewal Invoice", cancellationToken);
        }

        return Result<AssessInvoiceDto>.Success(dto);
    }

    /// <summary>Turns a paid invoice into active access. Called by the payment webhook.</summary>
    public async Task<Result> ActivateFromInvoiceAsync(Guid invoiceId, CancellationToken cancellationToken = default)
    {
        var invoice = await _db.Invoices.FirstOrDefaultAsync(i => i.Id == invoiceId, cancellationToken);

        // Top-ups do not extend a subscription; each one credits its own balance.
        if (invoice?.AssessAiPackId is not null && invoice.AssessOrganizationId is not null)
        {
            return await ActivateAiTopUpAsync(invoice, cancellationToken);
        }
        if (invoice?.AssessSmsCredits is not null && invoice.AssessOrganizationId is not null)
        {
            return await ActivateSmsTopUpAsync(invoice, cancellationToken);
        }
        if (invoice?.AssessSeatPackId is not null && invoice.AssessOrganizationId is not null)
        {
            return await ActivateSeatPackAsync(invoice, cancellationToken);
        }

        if (invoice?.AssessOrganizationId is not { } orgId || invoice.AssessPlanId is not { } planId)
        {
            return Result.Failure("Not a Renvovex Assess invoice.");
        }
        // Checked only on the plan path. Each top-up handler does its own PaidAt check, so a
        // repeated webhook never credits twice.
        if (invoice.PaidAt is not null)
        {
            return Result.Success(); // Already done. Safe for webhook retries.
        }

        var org = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.Id == orgId, cancellationToken);
        var plan = await _db.AssessPlans.AsNoTracking().FirstOrDefaultAsync(p => p.Id == planId, cancellationToken);
        if (org is null || plan is null)
        {
            return Result.Failure("The organisation or plan for this invoice no longer exists.");
        }

        var now = DateTimeOffset.UtcNow;
        // An unreadable or missing cycle is treated as monthly rather than failing the payment.
        var cycle = Enum.TryParse<AssessBillingCycle>(invoice.AssessCycle, out var parsed) ? parsed : AssessBillingCycle.Monthly;

        // A released organisation does not come back by paying: the invoice is marked paid and support is told
        // to refund it or onboard the organisation again.
        if (org.Status == AssessOrganizationStatus.Rejected)
        {
            // PaidAt is committed before the support email, so a webhook retry does not send the
            // email again. The retry returns Success, not this failure.
            invoice.PaidAt = now;
            await _db.SaveChangesAsync(cancellationToken);
            await _email.SendAsync("billing@platform.example", null, $"Assess invoice paid after it lapsed: {org.Name}",
                $"<p>Invoice {WebUtility.HtmlEncode(invoice.Reference)} for {WebUtility.HtmlEncode(org.Name)} was paid after it lapsed and the "
                + "organisation was released. Refund it, or onboard the organisation again in Console.</p>", cancellationToken);
            return Result.Failure("The organisation had already been released.");
        }

        ProvisionedAdmin? firstAdmin = null;
        var start = now;
        // An organisation awaiting payment always starts its period now, even if it holds an older
        // PeriodEndsAt.
        if (org.Status == AssessOrganizationStatus.AwaitingPayment)
        {
            // Paying approves an organisation that was waiting on payment and prepares its first admin.
            var prepared = await _provisioner.PrepareAsync(org, cancellationToken);
            // A failure here returns before anything is saved, so the invoice stays unpaid and a
            // webhook retry can try again.
            if (!prepared.Succeeded)
            {
                return Result.Failure(prepared.Errors);
            }
            firstAdmin = prepared.Data;

            org.Status = AssessOrganizationStatus.Approved;
            org.ReviewedAt = now;
            org.ReviewedBy ??= "payment";
        }
        else if (org.SubscriptionStatus == AssessSubscriptionStatus.Active
            && org.PeriodEndsAt is { } paidUntil && paidUntil > now)
        {
            // Still inside a paid period: buying now adds to it rather than throwing days away.
            start = paidUntil;
        }

        // What was actually billed becomes the organisation's price when it differs from the plan's table price.
        var billed = invoice.Provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase)
            ? invoice.Amount / 100m
            : invoice.Amount;
        var planPrice = AssessPlanPricing.Find(plan, invoice.Currency);
        var tableRate = cycle == AssessBillingCycle.Annual ? planPrice?.Annual : planPrice?.Monthly;
        // Billed amount becomes the organisation's price only when it differs from the table rate
        // for this cycle and currency. Paying the table price clears any earlier override. If the
        // plan has no price in the invoice currency, tableRate is null, so the billed amount is
        // always kept.
        org.PriceOverrideMajor = tableRate == billed ? null : billed;

        org.AssessPlanId = plan.Id;
        org.SubscriptionStatus = AssessSubscriptionStatus.Active;
        org.BillingCycle = cycle;
        // AddMonths clamps to the month's last day, so a period starting on 31 Jan ends on 28 or
        // 29 Feb.
        org.PeriodEndsAt = cycle == AssessBillingCycle.Annual ? start.AddYears(1) : start.AddMonths(1);
        // Clearing this lets the notices for the new period be sent again.
        org.BillingNoticeSent = null;
        org.UpdatedAt = now;

        invoice.PaidAt = now;
        await _db.SaveChangesAsync(cancellationToken);

        // Only after the commit, so the invite goes out for an organisation that is actually active.
        if (firstAdmin is not null)
        {
            await _provisioner.NotifyAsync(firstAdmin, cancellationToken);
        }

        if (!string.IsNullOrWhiteSpace(org.ContactEmail))
        {
            await _email.SendAsync(org.ContactEmail, org.ContactName, "Payment received for Renvovex Assess",
                AssessEmails.PaymentReceivedHtml(org.Name, plan.Name, org.PeriodEndsAt!.Value), cancellationToken: cancellationToken);
        }

        return Result.Success();
    }

    /// <summary>Adds a pack of AI credits to an organization once the invoice for it has been paid.</summary>
    private async Task<Result> ActivateAiTopUpAsync(Invoice invoice, CancellationToken cancellationToken)
    {
        if (invoice.PaidAt is not null)
        {
            return Result.Success();
        }

        var org = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.Id == invoice.AssessOrganizationId, cancellationToken);
        if (org is null)
        {
            return Result.Failure("The organisation for this invoice no longer exists.");
        }

        // A missing credit count adds zero, but the invoice is still marked paid.
        var credits = invoice.AssessAiCredits ?? 0;
        org.AiCreditBalance += credits;
        org.UpdatedAt = DateTimeOffset.UtcNow;
        invoice.PaidAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        if (!string.IsNullOrWhiteSpace(org.ContactEmail))
        {
            await _email.SendAsync(org.ContactEmail, org.ContactName, "AI credits added to Renvovex Assess",
                AssessEmails.AiTopUpPaidHtml(org.Name, credits, org.AiCreditBalance), cancellationToken: cancellationToken);
        }

        return Result.Success();
    }

    /// <summary>Adds a seat pack to an organization once the invoice for it has been paid.</summary>
    private async Task<Result> ActivateSeatPackAsync(Invoice invoice, CancellationToken cancellationToken)
    {
        if (invoice.PaidAt is not null)
        {
            return Result.Success();
        }

        var org = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.Id == invoice.AssessOrganizationId, cancellationToken);
        if (org is null)
        {
            return Result.Failure("The organisation for this invoice no longer exists.");
        }

        // The seats, months and name were copied onto the invoice when it was raised, so a pack
        // edited or removed since still delivers what was paid for.
        var packName = await _db.AssessSeatPacks.AsNoTracking()
            .Where(p => p.Id == invoice.AssessSeatPackId).Select(p => p.Name).FirstOrDefaultAsync(cancellationToken) ?? "Seat pack";
        var seats = invoice.AssessSeatPackSeats ?? 0;
        var now = DateTimeOffset.UtcNow;
        var purchase = new AssessSeatPackPurchase
        {
            OrganizationId = org.Id,
            SeatPackId = invoice.AssessSeatPackId,
            PackName = packName,
            Currency = invoice.Currency,
            Seats = seats,
            SeatsRemaining = seats,
            AmountMajor = invoice.Amount / 100m,
            ExpiresAt = now.AddMonths(invoice.AssessSeatPackMonths ?? 12),
            InvoiceId = invoice.Id,
        };
        _db.AssessSeatPackPurchases.Add(purchase);
        invoice.PaidAt = now;
        await _db.SaveChangesAsync(cancellationToken);

        if (!string.IsNullOrWhiteSpace(org.ContactEmail))
        {
            var seatsLeft = await AssessSeatPackLedger.SeatsLeftAsync(_db, org.Id, cancellationToken);
            await _email.SendAsync(org.ContactEmail, org.ContactName, "Seats added to Renvovex Assess",
                AssessEmails.SeatPackPaidHtml(org.Name, packName, seats, purchase.ExpiresAt, seatsLeft), cancellationToken: cancellationToken);
        }

        return Result.Success();
    }

    /// <summary>Adds a block of notification credits once the invoice for them has been paid.</summary>
    private async Task<Result> ActivateSmsTopUpAsync(Invoice invoice, CancellationToken cancellationToken)
    {
        if (invoice.PaidAt is not null)
        {
            return Result.Success();
        }

        var org = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.Id == invoice.AssessOrganizationId, cancellationToken);
        if (org is null)
        {
            return Result.Failure("The organisation for this invoice no longer exists.");
        }

        var credits = invoice.AssessSmsCredits ?? 0;
        org.SmsCreditBalance += credits;
        org.UpdatedAt = DateTimeOffset.UtcNow;
        invoice.PaidAt = DateTimeOffset.UtcNow;
        // BalanceAfter is read after the increment, so the ledger row matches the new balance. The
        // row and the balance are saved in one SaveChanges call.
        _db.AssessSmsCreditEntries.Add(new AssessSmsCreditEntry
        {
            OrganizationId = org.Id,
            Delta = credits,
            Reason = "purchase",
            BalanceAfter = org.SmsCreditBalance
        });
        await _db.SaveChangesAsync(cancellationToken);

        if (!string.IsNullOrWhiteSpace(org.ContactEmail))
        {
            await _email.SendAsync(org.ContactEmail, org.ContactName, "SMS credits added to Renvovex Assess",
                AssessEmails.SmsTopUpPaidHtml(org.Name, credits, org.SmsCreditBalance), cancellationToken: cancellationToken);
        }

        return Result.Success();
    }

    /// <summary>Issues a renewal invoice for an organization that renews automatically and whose period ends within three days either way.</summary>
    public async Task<AssessInvoiceDto?> IssueRenewalIfNeededAsync(Guid organizationId, CancellationToken cancellationToken = default)
    {
        var now = DateTimeOffset.UtcNow;
        var org = await _db.AssessOrganizations.Include(o => o.AssessPlan).FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);

        // Only inside the window: from three days before the period ends to three days after. Past that the
        // organization has already lapsed.
        if (org is null || !org.AutoRenew || org.Status != AssessOrganizationStatus.Approved
            || org.BillingSource != AssessBillingSource.AssessSubscription
            || org.SubscriptionStatus != AssessSubscriptionStatus.Active || org.AssessPlan is null
            || org.PeriodEndsAt is not { } periodEnds
            || periodEnds > now.AddDays(3) || now > periodEnds.AddDays(3))
        {
            return null;
        }

        // One open invoice at a time: do not pile a second one on while the first is still unpaid.
        var alreadyInvoiced = await _db.Invoices.AsNoTracking().AnyAsync(i =>
            i.AssessOrganizationId == organizationId && i.AssessAiPackId == null && i.AssessSmsCredits == null && i.AssessSeatPackId == null
            && i.PaidAt == null && i.DueAt > now, cancellationToken);
        if (alreadyInvoiced)
        {
            return null;
        }

        // What to renew at - the price the organisation holds today, and the cycle it currently bills in.
        var renewal = RenewalPrice(org, org.AssessPlan);
        if (renewal is null)
        {
            return null;
        }

        // The cycle string must parse back as AssessBillingCycle, because IssueInvoiceAsync parses
        // it with Enum.Parse.
        var cycle = (org.BillingCycle ?? AssessBillingCycle.Monthly).ToString();

        // This may set contact fields on the tracked organisation. They are saved only by a later
        // SaveChanges on the same context.
        var contactEmail = await ResolveContactAsync(org, cancellationToken);
        if (contactEmail is null)
        {
            return null;
        }

        // Issued in the currency the organization pays in, and payable until three days into the new period.
        var dueAt = periodEnds.AddDays(3);
        var result = await IssueInvoiceAsync(org, org.AssessPlan, cycle, renewal.Amount,
            activatesOnPayment: false, cancellationToken,
            dueAt: dueAt, renewsFrom: periodEnds, currencyOverride: renewal.Currency);
        return result.Succeeded ? result.Data : null;
    }

    public async Task<Result> SetAutoRenewAsync(Guid organizationId, bool enabled, CancellationToken cancellationToken = default)
    {
        var org = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);
        if (org is null)
        {
            return Result.Failure("Organisation not found.");
        }

        org.AutoRenew = enabled;
        org.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// The amount and currency an organization owes at renewal: the manual override if there is one, otherwise
    /// its plan's table price for its cycle in the currency it pays in. Null when there is nothing to charge.
    /// </summary>
    private static RenewalPriceInfo? RenewalPrice(AssessOrganization org, AssessPlan plan)
    {
        // A positive override always wins, whatever the table says. A zero or negative override
        // falls through to the table price.
        if (org.PriceOverrideMajor is > 0)
        {
            return new RenewalPriceInfo(AssessPlanPricing.OverrideCurrency(org), org.PriceOverrideMajor.Value);
        }

        var annual = org.BillingCycle == AssessBillingCycle.Annual;
        var (currency, amount) = AssessPlanPricing.PriceFor(org, plan, annual);
        // Null here means there is nothing to charge, and the renewal is skipped without an
        // invoice.
        return amount is > 0 ? new RenewalPriceInfo(currency, amount.Value) : null;
    }

    /// <summary>
    /// The email to send this organization's bills to. An organization without one gets the same fallback
    /// <see cref="SubscribeAsync"/> uses - the first admin's own account - and it is set on the organization.
    /// </summary>
    private async Task<string?> ResolveContactAsync(AssessOrganization org, CancellationToken cancellationToken)
    {
        // A whitespace-only email counts as missing and is replaced.
        if (!string.IsNullOrWhiteSpace(org.ContactEmail))
        {
            return org.ContactEmail;
        }

        var admin = await _db.AssessOrgUsers.AsNoTracking()
            .Where(u => u.OrganizationId == org.Id && u.IsActive && (u.Role == AssessOrgRole.Admin || u.Role == AssessOrgRole.Owner))
            .OrderBy(u => u.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);
        if (admin is null)
        {
            return null;
        }

        // Unlike SubscribeAsync, the email is overwritten here, but name and phone are only filled
        // when empty.
        org.ContactEmail = admin.Email;
        org.ContactName ??= admin.Name;
        org.ContactPhone ??= admin.Phone;
        return admin.Email;
    }

    /// <summary>The most recent unpaid, unexpired subscription invoice for an organization, optionally for one plan and cycle.</summary>
    private async Task<AssessInvoiceDto?> FindOpenInvoiceAsync(Guid organizationId, Guid? planId, string? cycle, CancellationToken cancellationToken)
    {
        var now = DateTimeOffset.UtcNow;
        var invoice = await _db.Invoices.AsNoTracking()
            .Where(i => i.AssessOrganizationId == organizationId && i.AssessAiPackId == null && i.AssessSmsCredits == null && i.AssessSeatPackId == null && i.PaidAt == null
                        && i.DueAt > now && (planId == null || i.AssessPlanId == planId) && (cycle == null || i.AssessCycle == cycle))
            .OrderByDescending(i => i.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);
        if (invoice is null)
        {
            return null;
        }

        var plan = await _db.AssessPlans.AsNoTracking().FirstOrDefaultAsync(p => p.Id == invoice.AssessPlanId, cancellationToken);
        // A deleted plan still yields a DTO, with the product name and an empty code.
        return ToDto(invoice, plan?.Name ?? "Renvovex Assess", plan?.Code ?? "", invoice.AssessCycle ?? "Monthly");
    }

    /// <summary>What a renewal bills: one amount, in one currency.</summary>
    private sealed record RenewalPriceInfo(string Currency, decimal Amount);

    private static AssessInvoiceDto ToDto(Invoice invoice, string planName, string planCode, string cycle) => new()
    {
        PlanName = planName,
        PlanCode = planCode,
        Cycle = cycle,
        AmountMajor = invoice.Provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase) ? invoice.Amount / 100m : invoice.Amount,
        Currency = invoice.Currency,
        DueAt = invoice.DueAt,
        PaymentUrl = invoice.PaymentUrl,
        Reference = invoice.Reference
    };
}
