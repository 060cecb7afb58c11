/*
 * Sells one-off AI credit packs to an organisation and reports its AI billing position. GetAsync
 * combines the credit status from the credits service with the active pack catalogue and any
 * unpaid AI invoice still within its term. BuyAsync first checks that the organisation is approved
 * and AI-enabled, and returns an open invoice for the same pack if one exists. Otherwise it picks
 * a recipient and payment provider, asks the invoice service to create the invoice, then emails
 * the payment link and texts it when possible. Both paths go through OpenInvoiceAsync and ToDto,
 * so an existing invoice and a new one come back in the same shape.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Common;
using RalleTo.Application.Invoices;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;


namespace RalleTo.Application.Assess;

public class AssessAiBillingService : IAssessAiBillingService
{
    /// <summary>How long a purchase invoice stays open before it falls due.</summary>
    private static readonly TimeSpan InvoiceTerm = TimeSpan.FromDays(3);

    private readonly IApplicationDbContext _db;
    private readonly IAssessAiCreditsService _credits;
    private readonly IInvoiceService _invoices;
    private readonly IAppInformationService _appInfo;
    private readonly IEmailSender _email;
    private readonly IPlatformSmsService _sms;
    private readonly IConfiguration _config;

    public AssessAiBillingService(IApplicationDbContext db, IAssessAiCreditsService credits, IInvoiceService invoices, IAppInformationService appInfo, IEmailSender email, IPlatformSmsService sms, IConfiguration config)
    {
        _db = db;
        _credits = credits;
        _invoices = invoices;
        _appInfo = appInfo;
        _email = email;
        _sms = sms;
        _config = config;
    }

    public async Task<AssessAiBillingDto> GetAsync(Guid organizationId, CancellationToken cancellationToken = default)
    {
        var status = await _credits.StatusAsync(organizationId, cancellationToken);

        // Packs are ordered by SortOrder, then by credit count, so packs with the same SortOrder
        // list smaller packs first; inactive packs are hidden here and are also refused by
        // BuyAsync.
        var packs = await _db.AssessAiPacks.AsNoTracking()
            .Where(p => p.IsActive)
            .OrderBy(p => p.SortOrder).ThenBy(p => p.Credits)
            .ToListAsync(cancellationToken);

        // A null pack id means the newest open AI invoice of any pack is shown.
        var openInvoice = await OpenInvoiceAsync(organizationId, null, cancellationToken);

        // PricePerCreditMajor is rounded to two places, e.g. a price of 150 for 100 credits gives
        // 1.50; a pack with zero credits reports 0 instead of dividing by zero.
        return new AssessAiBillingDto
        {
            Status = status,
            Packs = packs.Select(p => new AssessAiPackOfferDto
            {
                Id = p.Id,
                Name = p.Name,
                Credits = p.Credits,
                PriceMajor = p.PriceMajor,
                PricePerCreditMajor = p.Credits > 0 ? Math.Round(p.PriceMajor / p.Credits, 2) : 0m,
                IsHighlighted = p.IsHighlighted
            }).ToList(),
            OpenInvoice = openInvoice
        };
    }

    public async Task<Result<AssessInvoiceDto>> BuyAsync(Guid organizationId, Guid packId, CancellationToken cancellationToken = default)
    {
        // An unapproved organisation gets the same "not found" message as a missing one.
        var org = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);
        // Pending / Rejected orgs have no business carrying AI credits.
        if (org is null || org.Status != AssessOrganizationStatus.Approved)
            return Result<AssessInvoiceDto>.Failure("Organisation not found.");

        var status = await _credits.StatusAsync(organizationId, cancellationToken);
        // StatusAsync already reports Enabled as false for pack-only tenants even when their plan
        // includes AI, so IsPackOnlyAsync is asked again here only to choose the message.
        if (!status.Enabled)
        {
            // Pack-only tenants may have no Assess plan row at all - say so precisely.
            var packOnly = await AssessAccessState.IsPackOnlyAsync(_db, org, DateTimeOffset.UtcNow, cancellationToken);
            return Result<AssessInvoiceDto>.Failure(packOnly
                ? "AI is not available with seat packs alone. Choose a plan under Billing."
                : "AI is not part of your plan, so there are no credits to buy. Contact us to add it.");
        }

        // The IsActive filter refuses a pack that was retired after the catalogue was shown.
        var pack = await _db.AssessAiPacks.AsNoTracking()
            .FirstOrDefaultAsync(p => p.Id == packId && p.IsActive, cancellationToken);
        if (pack is null)
            return Result<AssessInvoiceDto>.Failure("That pack is not available.");

        // Already outstanding - hand back the same one rather than issuing a duplicate.
        var existing = await OpenInvoiceAsync(organizationId, packId, cancellationToken);
        // A repeat purchase of the same pack while its invoice is unpaid and not yet due returns
        // that invoice without sending the email or SMS again.
        if (existing is not null)
            return Result<AssessInvoiceDto>.Success(existing);

        // The earliest-created active admin or owner is the fallback contact; this query runs even
        // when the organisation has its own contact details.
        var admin = await _db.AssessOrgUsers.AsNoTracking()
            .Where(u => u.OrganizationId == organizationId && u.IsActive
                     && (u.Role == AssessOrgRole.Admin || u.Role == AssessOrgRole.Owner))
            .OrderBy(u => u.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);

        // Each contact field falls back on its own: email and phone come from the organisation,
        // then the admin. Name also falls back to the organisation name. Phone may end up null.
        var email = org.ContactEmail ?? admin?.Email;
        if (string.IsNullOrWhiteSpace(email))
            return Result<AssessInvoiceDto>.Failure("There is no email to send the invoice to.");

        var name = org.ContactName ?? admin?.Name ?? org.Name;
        var phone = org.ContactPhone ?? admin?.Phone;
        // The provider comes from stored app information, then configuration, then a fixed
        // default. It also decides whether ToDto treats the stored amount as minor units.
        var provider = await _appInfo.GetStringAsync("PlatformPaymentProvider", cancellationToken)
                       ?? _config["App:PlatformPaymentProvider"]
                       ?? "Paystack";

        // The due date is fixed at purchase time, and OpenInvoiceAsync stops returning the invoice
        // once this moment passes.
        var due = DateTimeOffset.UtcNow.Add(InvoiceTerm);

        Invoice invoice;
        try
        {
            invoice = await _invoices.CreateAssessAiInvoiceAsync(
                org, pack.Id, pack.Name, pack.Credits, provider, pack.PriceMajor, email, phone, name, due, cancellationToken);
        }
        catch (HttpRequestException)
        {
            return Result<AssessInvoiceDto>.Failure("We could not reach the payment provider to create the invoice. Please try again.");
        }

        var dto = ToDto(invoice, pack.Name);
        // The N2 format gives two decimals with group separators, e.g. 1500 becomes "1,500.00"
        // under an English culture.
        var amountText = $"{dto.Currency} {dto.AmountMajor:N2}";

        // The email is sent after the invoice exists, so if sending throws, a later BuyAsync for
        // the same pack returns that invoice without resending.
        await _email.SendAsync(email, name, $"Renvovex Assess AI credits for {org.Name}",
            AssessEmails.AiTopUpInvoiceHtml(org.Name, pack.Name, pack.Credits, amountText, due, dto.PaymentUrl), cancellationToken);

        if (AssessPhone.CanSms(phone))
        {
            // The null-forgiving operator relies on CanSms having accepted the number.
            await _sms.SendAsync(null, [phone!], $"Renvovex Assess: {pack.Credits} AI credits for {org.Name}, {amountText}. Pay by {due:dd MMM}: {dto.PaymentUrl}", "Assess AI Top-up Invoice", cancellationToken);
        }

        return Result<AssessInvoiceDto>.Success(dto);
    }

    /// <summary>The org's open, unsettled AI top-up invoice that is not yet due (of a matching pack, when given).</summary>
    private async Task<AssessInvoiceDto?> OpenInvoiceAsync(Guid organizationId, Guid? packId, CancellationToken cancellationToken)
    {
        // The time is captured once, so the due check uses the same instant for every row.
        var now = DateTimeOffset.UtcNow;

        // AI top-up invoices are recognised by a non-null pack id; unpaid invoices past their due
        // date are ignored, and the newest match wins.
        var invoice = await _db.Invoices.AsNoTracking()
            .Where(i => i.AssessOrganizationId == organizationId
                     && i.AssessAiPackId != null
                     && i.PaidAt == null
                     && i.DueAt > now
                     && (packId == null || i.AssessAiPackId == packId))
            .OrderByDescending(i => i.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);

        if (invoice is null)
            return null;

        // The pack name is looked up separately, and "AI credits" is used when the pack row no
        // longer exists.
        var packName = await _db.AssessAiPacks.AsNoTracking()
            .Where(p => p.Id == invoice.AssessAiPackId)
            .Select(p => p.Name)
            .FirstOrDefaultAsync(cancellationToken);

        return ToDto(invoice, packName ?? "AI credits");
    }

    /// <summary>
    /// An AI invoice is mapped onto the plan-invoice shape: PlanCode carries the pack id and Cycle
    /// is always "One-off". For a provider matching "Paystack" in any letter case, the amount is
    /// divided by 100, e.g. 150000 becomes 1500.00; other providers' amounts are used as stored.
    /// </summary>
    private static AssessInvoiceDto ToDto(Invoice invoice, string packName) => new()
    {
        PlanName = packName,
        PlanCode = invoice.AssessAiPackId?.ToString() ?? string.Empty,
        Cycle = "One-off",
        // Paystack invoices are stored in minor units; mirror back to major.
        AmountMajor = invoice.Provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase)
            ? invoice.Amount / 100m
            : (decimal)invoice.Amount,
        DueAt = invoice.DueAt,
        PaymentUrl = invoice.PaymentUrl,
        Reference = invoice.Reference
    };
}
