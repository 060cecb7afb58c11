/*
 * Manages prepaid booking-SMS credits per organisation: it reports the balance, the priced tiers
 * and the recent ledger, issues top-up invoices, and spends one credit for each text sent.
 * StatusAsync and BuyAsync share OpenInvoiceAsync to find an unpaid, unexpired SMS invoice, and
 * ToDto turns invoices into major-unit amounts. TrySendAsync takes one credit off the organisation
 * row in the database before calling the gateway. It puts the credit back if the send fails,
 * otherwise writes a ledger entry and may email a warning. Only organisations whose country
 * AssessPhone.IsGhana accepts can buy credits.
 */
using RalleTo.Application.Common;
using RalleTo.Application.Invoices;
using RalleTo.Application.SmsTopup;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;
using EvvoRix.Sms;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace RalleTo.Application.Assess;

/// <summary>
/// Booking-SMS credits for the Ghana pilot. Sending a text costs a credit and top-ups go
/// through the invoice engine.
///
/// <para>A credit is recorded only when the gateway accepted the message, since that is when
/// the cost is real. That also means a failed send can be retried without losing money,
/// without ever charging for a text that never went out.</para>
/// </summary>
public class AssessSmsCreditsService : IAssessSmsCreditsService
{
    /// <summary>
    /// Compared by equality in TrySendAsync, so the warning fires only when a send leaves the
    /// balance at exactly this value or at zero, not on every send below it.
    /// </summary>
    private const int LowBalance = 10;
    /// <summary>
    /// Sets the due date on new top-up invoices; once it passes, OpenInvoiceAsync stops returning
    /// that invoice, so BuyAsync will create a fresh one.
    /// </summary>
    private static readonly TimeSpan InvoiceTerm = TimeSpan.FromDays(3);

    private readonly IApplicationDbContext _db;
    private readonly ISmsService _sms;
    private readonly ISmsTopupService _pricing;
    private readonly IInvoiceService _invoices;
    private readonly IAppInformationService _appInfo;
    private readonly IEmailSender _email;
    private readonly IConfiguration _config;
    private readonly ILogger<AssessSmsCreditsService> _logger;
    private readonly string _baseUrl;

    public AssessSmsCreditsService(
        IApplicationDbContext db,
        ISmsService sms,
        ISmsTopupService pricing,
        IInvoiceService invoices,
        IAppInformationService appInfo,
        IEmailSender email,
        IConfiguration config,
        ILogger<AssessSmsCreditsService> logger)
    {
        _db = db;
        _sms = sms;
        _pricing = pricing;
        _invoices = invoices;
        _appInfo = appInfo;
        _email = email;
        _config = config;
        _logger = logger;
        _baseUrl = (config["App:AssessAppBaseUrl"] ?? "https://assess.renvovex.com").TrimEnd('/');
    }

    /// <summary>
    /// FirstAsync throws when the organisation does not exist, unlike BuyAsync, which returns a
    /// failure result.
    /// </summary>
    public async Task<AssessSmsStatusDto> StatusAsync(Guid organizationId, CancellationToken cancellationToken = default)
    {
        var org = await _db.AssessOrganizations.AsNoTracking()
            .FirstAsync(o => o.Id == organizationId, cancellationToken);

        var pricing = await _pricing.GetPricingAsync(cancellationToken);

        // Only the 30 newest ledger entries are returned, newest first.
        var recent = await _db.AssessSmsCreditEntries.AsNoTracking()
            .Where(e => e.OrganizationId == organizationId)
            .OrderByDescending(e => e.CreatedAt)
            .Take(30)
            .ToListAsync(cancellationToken);

        return new AssessSmsStatusDto
        {
            Balance = org.SmsCreditBalance,
            CanSms = AssessPhone.IsGhana(org.Country),
            Tiers = pricing.Tiers
                .Where(t => t.Quantity > 0 && t.Amount > 0)
                .Select(t => new SmsTierDto { Multiplier = t.Multiplier, Credits = t.Quantity, AmountMajor = t.Amount })
                .ToList(),
            Recent = recent.Select(e => new SmsCreditEntryDto
            {
                Delta = e.Delta,
                Reason = e.Reason,
                BalanceAfter = e.BalanceAfter,
                At = e.CreatedAt,
            }).ToList(),
            OpenInvoice = await OpenInvoiceAsync(organizationId, null, cancellationToken),
        };
    }

    /// <summary>
    /// The multiplier selects a tier. Checks run in order: approved organisation, Ghana country,
    /// valid tier, reusable open invoice. Only after that is an invoice created.
    /// </summary>
    public async Task<Result<AssessInvoiceDto>> BuyAsync(
        Guid organizationId, int multiplier, CancellationToken cancellationToken = default)
    {
        var org = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);
        // An unapproved organisation gets the same message as a missing one.
        if (org is null || org.Status != AssessOrganizationStatus.Approved)
            return Result<AssessInvoiceDto>.Failure("Organisation not found.");

        if (!AssessPhone.IsGhana(org.Country))
            return Result<AssessInvoiceDto>.Failure(
                "SMS only reaches Ghana numbers for now, so there are no credits to buy. " +
                "Booking messages go by email.");

        var pricing = await _pricing.GetPricingAsync(cancellationToken);
        // If several tiers share a multiplier, the first one listed wins.
        var tier = pricing.Tiers.FirstOrDefault(t => t.Multiplier == multiplier);
        if (tier is null || tier.Quantity <= 0 || tier.Amount <= 0)
            return Result<AssessInvoiceDto>.Failure("SMS pricing isn't set up yet. Contact Renvovex to buy credits.");

        // Adding to an unpaid invoice rather than stacking a new one would mean changing
        // its amount after the customer has it open on their screen.
        var existing = await OpenInvoiceAsync(organizationId, tier.Quantity, cancellationToken);
        // Only an open invoice for the same credit count is reused. Buying a different tier
        // creates a second invoice alongside it.
        if (existing is not null)
            return Result<AssessInvoiceDto>.Success(existing);

        // Fallback contact: the earliest-created active admin or owner, used only where the
        // organisation's own contact fields are null.
        var contact = await _db.AssessOrgUsers.AsNoTracking()
            .Where(u => u.OrganizationId == organizationId && u.IsActive
                        && (u.Role == AssessOrgRole.Admin || u.Role == AssessOrgRole.Owner))
            .OrderBy(u => u.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);

        var email = org.ContactEmail ?? contact?.Email;
        if (string.IsNullOrWhiteSpace(email))
            return Result<AssessInvoiceDto>.Failure("There is no email to send the invoice to.");

        var name = org.ContactName ?? contact?.Name ?? org.Name;
        var phone = org.ContactPhone ?? contact?.Phone;
        // The app-information store wins over configuration, which wins over "Paystack"; the
        // provider later decides whether ToDto divides the amount by 100.
        var provider = await _appInfo.GetStringAsync("PlatformPaymentProvider", cancellationToken)
                       ?? _config["App:PlatformPaymentProvider"] ?? "Paystack";

        var due = DateTimeOffset.UtcNow.Add(InvoiceTerm);

        Domain.Entities.Invoice invoice;
        try
        {
            // Only HttpRequestException is turned into a failure result; any other exception from
            // the invoice service reaches the caller.
            invoice = await _invoices.CreateAssessSmsInvoiceAsync(
                org, tier.Quantity, provider, tier.Amount, email, phone, name, due, cancellationToken);
        }
        catch (HttpRequestException)
        {
            return Result<AssessInvoiceDto>.Failure(
                "We could not reach the payment provider to create the invoice. Please try again.");
        }

        var dto = ToDto(invoice);
        // If this email throws, the invoice already exists. A repeat purchase of the same tier
        // then returns that invoice through OpenInvoiceAsync without emailing it again.
        await _email.SendAsync(
            email, name, $"Renvovex Assess SMS credits for {org.Name}",
            AssessEmails.SmsTopUpInvoiceHtml(org.Name, tier.Quantity,
                $"{dto.Currency} {dto.AmountMajor:N2}", due, dto.PaymentUrl),
            cancellationToken);

        return Result<AssessInvoiceDto>.Success(dto);
    }

    /// <summary>
    /// Convenience overload that records no invoice on the ledger entry.
    /// </summary>
    public Task<bool> TrySendAsync(
        Guid organizationId, string? phone, string message, string reason,
        Guid? bookingId, CancellationToken cancellationToken = default)
        => TrySendAsync(organizationId, phone, message, reason, bookingId, null, cancellationToken);

    public async Task<bool> TrySendAsync(
        Guid organizationId, string? phone, string message, string reason,
        Guid? bookingId, Guid? invoiceId, CancellationToken cancellationToken = default)
    {
        // Numbers that AssessPhone.CanSms rejects return false before the balance is touched.
        if (!AssessPhone.CanSms(phone)) return false;

        // Reserve the credit up front so two sends racing on the last one cannot both
        // leave. The update only applies while a credit is actually there.
        var reserved = await _db.AssessOrganizations
            .Where(o => o.Id == organizationId && o.SmsCreditBalance > 0)
            .ExecuteUpdateAsync(set => set.SetProperty(o => o.SmsCreditBalance, o => o.SmsCreditBalance - 1),
                cancellationToken);
        if (reserved == 0) return false;

        bool sent;
        try
        {
            // The null-forgiving operator relies on CanSms having accepted the number.
            sent = await _sms.SendSMSAsync(new List<string> { phone! }, message, cancellationToken);
        }
        catch (Exception ex)
        {
            // Gateway exceptions are logged and treated as a failed send so the refund below still
            // runs.
            _logger.LogError(ex, "Sending a booking SMS for organisation {OrganizationId} failed.", organizationId);
            sent = false;
        }

        if (!sent)
        {
            // Refunding the reserved credit writes no ledger entry, so the ledger lists only texts
            // that went out.
            await _db.AssessOrganizations
                .Where(o => o.Id == organizationId)
                .ExecuteUpdateAsync(set => set.SetProperty(o => o.SmsCreditBalance, o => o.SmsCreditBalance + 1),
                    cancellationToken);
            return false;
        }

        try
        {
            // The balance is read after the send, so it can already include other sends or
            // top-ups. For example, 11 reserved down to 10 reads back 10 and triggers the
            // low-balance email.
            var balance = await _db.AssessOrganizations.AsNoTracking()
                .Where(o => o.Id == organizationId)
                .Select(o => o.SmsCreditBalance)
                .FirstAsync(cancellationToken);

            _db.AssessSmsCreditEntries.Add(new AssessSmsCreditEntry
            {
                OrganizationId = organizationId,
                Delta = -1,
                Reason = reason,
                BookingId = bookingId,
                InvoiceId = invoiceId,
                BalanceAfter = balance,
            });
            // Persists only the ledger entry; the balance itself was changed by ExecuteUpdateAsync
            // outside change tracking.
            await _db.SaveChangesAsync(cancellationToken);

            // A failure here or in the warning email is caught below and still returns true.
            if (balance == 0 || balance == LowBalance)
                await WarnAsync(organizationId, balance, cancellationToken);
        }
        catch (Exception ex)
        {
            // The text went out and the credit is spent; an exception here would tell the
            // customer it failed.
            _logger.LogError(ex, "Recording a booking SMS for organisation {OrganizationId} failed after it was sent.", organizationId);
        }

        return true;
    }

    /// <summary>
    /// Unlike BuyAsync, this uses only the organisation's own contact email, with no fallback to
    /// its users. It silently does nothing when that email is blank.
    /// </summary>
    private async Task WarnAsync(Guid organizationId, int balance, CancellationToken cancellationToken)
    {
        var org = await _db.AssessOrganizations.AsNoTracking()
            .FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);
        if (org is null || string.IsNullOrWhiteSpace(org.ContactEmail)) return;

        // A zero balance gets the out-of-credits subject; any other balance gets the running-low
        // one.
        await _email.SendAsync(
            org.ContactEmail, org.ContactName,
            balance == 0 ? "You have run out of SMS credits" : "Your SMS credits are running low",
            AssessEmails.SmsLowHtml(org.Name, balance, $"{_baseUrl}/app/bookings/sms"),
            cancellationToken);
    }

    /// <summary>
    /// A null credits value matches an open SMS invoice of any size; otherwise the credit count
    /// must match. The newest match wins.
    /// </summary>
    private async Task<AssessInvoiceDto?> OpenInvoiceAsync(Guid organizationId, int? credits, CancellationToken cancellationToken)
    {
        var now = DateTimeOffset.UtcNow;
        // A non-null AssessSmsCredits marks an invoice as an SMS top-up. Paid or past-due invoices
        // are excluded.
        var invoice = await _db.Invoices.AsNoTracking()
            .Where(i => i.AssessOrganizationId == organizationId
                        && i.AssessSmsCredits != null
                        && i.PaidAt == null
                        && i.DueAt > now
                        && (credits == null || i.AssessSmsCredits == credits))
            .OrderByDescending(i => i.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);

        return invoice is null ? null : ToDto(invoice);
    }

    /// <summary>
    /// A null credit count shows as 0. For example, 1000 credits becomes "1,000 SMS credits", with
    /// the separator following the current culture.
    /// </summary>
    private static AssessInvoiceDto ToDto(Domain.Entities.Invoice invoice) => new()
    {
        PlanName = $"{invoice.AssessSmsCredits.GetValueOrDefault():N0} SMS credits",
        PlanCode = "sms",
        Cycle = "One-off",
        // Paystack amounts are stored in minor units, everything else in whole units.
        AmountMajor = invoice.Provider.Equals("Paystack", StringComparison.OrdinalIgnoreCase)
            ? invoice.Amount / 100m
            : invoice.Amount,
        DueAt = invoice.DueAt,
        PaymentUrl = invoice.PaymentUrl,
        Reference = invoice.Reference,
    };
}
