using System.Net.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Common;
using RalleTo.Application.Invoices;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Assess;

/// <summary>One purchase's share of the pack, as the billing page shows it.</summary>
public class AssessSeatPackPurchaseDto
{
    public Guid Id { get; init; }
    public string PackName { get; init; } = string.Empty;
    public int Seats { get; init; }
    public int SeatsRemaining { get; init; }
    public DateTimeOffset PurchasedAt { get; init; }
    public DateTimeOffset ExpiresAt { get; init; }
    public bool Expired { get; init; }
}

public class AssessSeatPackBillingDto
{
    /// <summary>What is left across packs that have not expired.</summary>
    public int SeatsLeft { get; init; }

    /// <summary>The pack the organisation is currently buying, if one is in flight.</summary>
    public AssessInvoiceDto? OpenInvoice { get; init; }

    public IReadOnlyList<AssessSeatPackPurchaseDto> Purchases { get; init; } = Array.Empty<AssessSeatPackPurchaseDto>();
}

public class AssessSeatPackBillingService(
    IApplicationDbContext db,
    IInvoiceService invoices,
    IAppInformationService appInfo,
    IEmailSender email,
    IPlatformSmsService sms,
    IConfiguration config) : IAssessSeatPackBillingService
{
    private readonly IEmailSender _email = email;

    public async Task<AssessSeatPackBillingDto> GetAsync(Guid organizationId, CancellationToken cancellationToken = default)
    {
        var now = DateTimeOffset.UtcNow;
        var purchases = await db.AssessSeatPackPurchases.AsNoTracking()
            .Where(p => p.OrganizationId == organizationId)
            .OrderByDescending(p => p.CreatedAt).Take(50)
            .ToListAsync(cancellationToken);

        var dto = new AssessSeatPackBillingDto
        {
            SeatsLeft = purchases.Where(p => p.ExpiresAt > now).Sum(p => p.SeatsRemaining),
            Purchases = purchases.Select(p => new AssessSeatPackPurchaseDto
            {
                Id = p.Id,
                PackName = p.PackName,
                Seats = p.Seats,
                SeatsRemaining = p.SeatsRemaining,
                PurchasedAt = p.CreatedAt,
                ExpiresAt = p.ExpiresAt,
                Expired = p.ExpiresAt <= now
            }).ToList(),
            OpenInvoice = await OpenInvoiceAsync(organizationId, null, cancellationToken)
        };

        return dto;
    }

    /// <summary>The pack's price in the organisation's wanted currency, else
    /// its first listed price.</summary>
    public (string Currency, decimal Amount) PriceFor(AssessOrganization org, AssessSeatPack pack)
    {
        var wanted = AssessPlanPricing.WantedCurrency(org);
        var price = AssessSeatPackPricing.All(pack)
            .FirstOrDefault(p => string.Equals(p.Currency, wanted, StringComparison.OrdinalIgnoreCase))
                    ?? AssessSeatPackPricing.All(pack)[0];
        return (price.Currency, price.PriceMajor);
    }

    public async Task<Result<AssessInvoiceDto>> BuyAsync(Guid organizationId, Guid packId, CancellationToken cancellationToken = default)
    {
        var org = await db.AssessOrganizations.FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);
        if (org is null || org.Status != AssessOrganizationStatus.Approved)
            return Result<AssessInvoiceDto>.Failure("Organisation not found.");
        if (org.BillingSource == AssessBillingSource.SchoolEnterprisePlan)
            return Result<AssessInvoiceDto>.Failure("Renvovex Assess is included in your school's plan, so there is nothing to buy.");

        var pack = await db.AssessSeatPacks.AsNoTracking()
            .FirstOrDefaultAsync(p => p.Id == packId && p.IsActive, cancellationToken);
        if (pack is null) return Result<AssessInvoiceDto>.Failure("That pack is not available.");

        // One open invoice per pack at a time — a second click hands back the
        // one already in flight rather than billing twice.
        var open = await OpenInvoiceAsync(organizationId, packId, cancellationToken);
        if (open is not null) return Result<AssessInvoiceDto>.Success(open);

        // Without contact details on the organisation, the earliest active
        // admin or owner receives the invoice.
        var to = await db.AssessOrgUsers.AsNoTracking()
            .Where(u => u.OrganizationId == organizationId && u.IsActive
                        && (u.Role == AssessOrgRole.Admin || u.Role == AssessOrgRole.Owner))
            .OrderBy(u => u.CreatedAt).FirstOrDefaultAsync(cancellationToken);

        // The ?? only falls back on null. A blank ContactEmail is not replaced by the admin's
        // address, so the check below fails instead.
        var email = org.ContactEmail ?? to?.Email;
        if (string.IsNullOrWhiteSpace(email))
            return Result<AssessInvoiceDto>.Failure("There is no email to send the invoice to.");

        // When no contact or admin name exists, the organisation's own name is used.
        var name = org.ContactName ?? to?.Name ?? org.Name;
        var phone = org.ContactPhone ?? to?.Phone;

        var (currency, amount) = PriceFor(org, pack);

        // Only cedi prices may go through a local provider.
        var provider = await appInfo.GetStringAsync("PlatformPaymentProvider", cancellationToken)
                       ?? config["App:PlatformPaymentProvider"] ?? "Paystack";
        // A non-cedi price always goes to Paystack, whatever provider is configured.
        if (currency != "GHS")
            provider = "Paystack";

        // Due time is three days from now, and the same time goes into the email and SMS text.
        var due = DateTimeOffset.UtcNow.Add(InvoiceTerm);
        Domain.Entities.Invoice invoice;
        try
        {
            invoice = await invoices.CreateAssessSeatPackInvoiceAsync(
                org, pack.Id, pack.Name, pack.Seats, pack.ValidityMonths, provider, amount,
                email, phone, name, due, cancellationToken, currency);
        }
        catch (HttpRequestException)
        {
            return Result<AssessInvoiceDto>.Failure("We could not reach the payment provider to create the invoice. Please try again.");
        }

        var dto = ToDto(invoice, pack.Name);

        var amountText = $"{dto.Currency} {dto.AmountMajor:N2}";
        // These sends happen after the invoice exists. If one throws, the invoice stays open, and
        // a retry for the same pack returns it through the check above instead of creating
        // another.
        await _email.SendAsync(email, name, $"Renvovex Assess seat pack for {org.Name}",
            AssessEmails.SeatPackInvoiceHtml(org.Name, pack.Name, pack.Seats, pack.ValidityMonths, amountText, due, dto.PaymentUrl),
            cancellationToken);
        // CanSms gates the send, and the null-forgiving phone below relies on it.
        if (AssessPhone.CanSms(phone))
            await sms.SendAsync(null, [phone!],
                $"Renvovex Assess: {pack.Seats} candidate seats for {org.Name}, {amountText}. Pay by {due:dd MMM}: {dto.PaymentUrl}",
                "Assess Seat Pack Invoice", cancellationToken);

        return Result<AssessInvoiceDto>.Success(dto);
    }

    /// <summary>The invoice already out for this pack, if any — open, unpaid
    /// and not past due.</summary>
    private async Task<AssessInvoiceDto?> OpenInvoiceAsync(
        Guid organizationId, Guid? packId, CancellationToken cancellationToken)
    {
        var now = DateTimeOffset.UtcNow;
        // An invoice counts as open while it is unpaid and before its due time. Once past due, a
        // new one can be created for the same pack.
        var invoice = await db.Invoices.AsNoTracking()
            .Where(i => i.AssessOrganizationId == organizationId && i.AssessSeatPackId != null
                        && i.PaidAt == null && i.DueAt > now
                        && (packId == null || i.AssessSeatPackId == packId))
            .OrderByDescending(i => i.CreatedAt).FirstOrDefaultAsync(cancellationToken);
        if (invoice is null) return null;

        var pack = await db.AssessSeatPacks.AsNoTracking()
            .FirstOrDefaultAsync(p => p.Id == invoice.AssessSeatPackId, cancellationToken);
        // The pack may have been removed since the invoice was made, so a generic name stands in.
        return ToDto(invoice, pack?.Name ?? "Seat pack");
    }

    private static AssessInvoiceDto ToDto(Domain.Entities.Invoice invoice, string packName)
    {
        // The UI reads the amount in major units; Paystack carries minor
        // units. A local provider's Amount is already major.
        var isMinor = String.Equals(invoice.Provider, "Paystack", StringComparison.OrdinalIgnoreCase);
        return new AssessInvoiceDto
        {
            PlanCode = invoice.AssessSeatPackId?.ToString() ?? string.Empty,
            PlanName = packName,
            Cycle = "One-off",
            AmountMajor = isMinor ? invoice.Amount / 100m : invoice.Amount,
            Currency = invoice.Currency,
            DueAt = invoice.DueAt,
            PaymentUrl = invoice.PaymentUrl,
            Reference = invoice.Reference
        };
    }

    /// <summary>How long a seat pack invoice stays open.</summary>
    private static readonly TimeSpan InvoiceTerm = TimeSpan.FromDays(3);
}

/// <summary>
/// Seat accounting for the packs an organisation buys: seats beyond the plan,
/// what is left on packs that have not expired, and taking seats off them.
/// </summary>
public static class AssessSeatPackLedger
{
    /// <summary>Seats beyond what the plan includes, given what has been used.</summary>
    public static int Overflow(int used, int included, int adding)
    {
        // Counts only seats that go past whatever the plan still has free. If used is already over
        // included, every added seat is overflow. For example, used 8, included 10, adding 5 gives
        // 8 + 5 − 10 = 3. Used 12, included 10, adding 5 gives 12 + 5 − 12 = 5. The result is
        // never negative.
        var after = Math.Max(0, used + adding - Math.Max(used, included));
        return after;
    }

    /// <summary>True once any pack bought still has time on it.</summary>
    public static Task<bool> HasActivePackAsync(IApplicationDbContext db, Guid organizationId, CancellationToken cancellationToken)
    {
        var now = DateTimeOffset.UtcNow;
        // Any unexpired purchase counts, even one with no seats left.
        return db.AssessSeatPackPurchases.AsNoTracking()
            .AnyAsync(p => p.OrganizationId == organizationId && p.ExpiresAt > now, cancellationToken);
    }

    /// <summary>Seats left across packs that have not expired.</summary>
    public static async Task<int> SeatsLeftAsync(IApplicationDbContext db, Guid organizationId, CancellationToken cancellationToken)
    {
        var now = DateTimeOffset.UtcNow;
        // Rows with zero seats are filtered out. They add nothing to the sum, but excluding them
        // keeps this query the same as the one TakeAsync deducts from.
        return await db.AssessSeatPackPurchases.AsNoTracking()
            .Where(p => p.OrganizationId == organizationId && p.ExpiresAt > now && p.SeatsRemaining > 0)
            .SumAsync(p => p.SeatsRemaining, cancellationToken);
    }

    /// <summary>Takes <paramref name="seats"/> off the packs, oldest expiry first.</summary>
    public static async Task<bool> TakeAsync(IApplicationDbContext db, Guid organizationId, int seats, CancellationToken cancellationToken)
    {
        if (seats <= 0) return true;
        var now = DateTimeOffset.UtcNow;
        // Tracked on purpose, because the loop edits these rows. Nothing here saves them, so the
        // caller must save changes for the deduction to stick.
        var purchases = await db.AssessSeatPackPurchases
            .Where(p => p.OrganizationId == organizationId && p.ExpiresAt > now && p.SeatsRemaining > 0)
            .OrderBy(p => p.ExpiresAt).ThenBy(p => p.CreatedAt)
            .ToListAsync(cancellationToken);

        // The total is checked before any pack is touched, so a short balance changes nothing
        // rather than draining packs part way.
        if (purchases.Sum(p => p.SeatsRemaining) < seats) return false;

        var left = seats;
        foreach (var p in purchases)
        {
            // Packs closest to expiry give up seats first, and the earliest bought breaks ties.
            // For example, taking 7 from packs holding 5 and 10 leaves 0 and 8.
            var take = Math.Min(left, p.SeatsRemaining);
            p.SeatsRemaining -= take;
            p.UpdatedAt = now;
            left -= take;
            if (left == 0) break;
        }
        return true;
    }
}

public record AssessSeatPackPrice(string Currency, decimal PriceMajor, decimal PricePerSeatMajor = 0m);
