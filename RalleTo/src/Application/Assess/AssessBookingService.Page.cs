/*
 * Builds the public booking page for an organisation looked up by its public identifier, or
 * returns a 404 failure when none is found. It loads booking settings, plan entitlements, active
 * offers, opening hours, this month's booking count, custom fields and automatic discounts, and
 * merges them into one page DTO. The reason bookings are closed, if any, is decided before the DTO
 * is built. Whether offers show payment details depends on the payment handling mode.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public partial class AssessBookingService : IAssessBookingService
{
    private async Task<SitOutcome<PublicBookingPageDto>> BuildPageAsync(string organisation, CancellationToken cancellationToken)
    {
        var org = await FindPublicOrgAsync(organisation, cancellationToken);
        if (org == null)
            return SitOutcome<PublicBookingPageDto>.Fail(404, "This address does not lead to a booking page.");

        var settings = await SettingsAsync(org.Id, false, cancellationToken);
        var ent = AssessEntitlements.From(org, org.AssessPlan, false);
        // Soft-deleted and inactive offers are left out. Images are loaded now because each offer
        // DTO lists their URLs.
        var offers = await _db.AssessBookingOffers.AsNoTracking()
            .Include(o => o.Images)
            .Where(o => o.OrganizationId == org.Id && o.DeletedAt == null && o.IsActive)
            .OrderBy(o => o.SortOrder).ThenBy(o => o.CreatedAt)
            .ToListAsync(cancellationToken);

        var hasHours = await _db.AssessBookingHours.AnyAsync(h => h.OrganizationId == org.Id, cancellationToken);
        var monthStart = MonthStart();
        // The count query runs only when the plan sets a cap, because && stops early. Both
        // cancelled statuses are excluded, so with a cap of 50 and 50 live bookings since the
        // month start, the page reports the cap as reached.
        var overMonthlyCap = ent.MaxBookingsPerMonth is { } cap && cap <= await _db.AssessBookings
            .CountAsync(b => b.OrganizationId == org.Id && b.CreatedAt >= monthStart && b.Status != AssessBookingStatus.CancelledByClient && b.Status != AssessBookingStatus.CancelledByOrganiser, cancellationToken);
        string? closedReason = null;
        // The general closed message takes precedence, so the monthly-cap message appears only
        // when everything else is in place.
        if (!ent.Bookings || !settings.IsOpen || !hasHours || offers.Count == 0) closedReason = "This organiser is not taking bookings right now.";
        else if (overMonthlyCap) closedReason = "This organiser is not taking more bookings this month.";

        var fields = await _db.AssessBookingFields.AsNoTracking()
            .Where(f => f.OrganizationId == org.Id)
            .OrderBy(f => f.SortOrder).ToListAsync(cancellationToken);

        // When payment handling is not Organiser, payment details need both the Payments
        // entitlement and accepted payment terms. Otherwise they depend on ManualReady.
        var payable = settings.PaymentHandling != AssessBookingPaymentHandling.Organiser
            ? ent.Payments && org.PaymentTermsAcceptedAt != null
            : ManualReady(settings);

        // The banner and brand colour appear only when the plan allows them, and missing contact
        // details in the settings fall back to the organisation's. When payment is not possible,
        // each offer shows pay mode None and 0 due now.
        var evt = new PublicBookingPageDto
        {
            OrganisationName = org.Name, OrganisationSlug = org.Slug, LogoUrl = org.LogoUrl,
            BannerUrl = ent.Banner ? org.BannerUrl : null,
            BrandColor = !string.IsNullOrEmpty(org.BrandColor) && ent.CustomColour ? org.BrandColor : null,
            ServiceLabel = settings.ServiceLabel, Currency = AssessCurrency.CodeFor(org.Country), TimeZone = settings.TimeZone,
            CanBook = closedReason == null, ClosedReason = closedReason,
            RequirePhone = settings.RequirePhone,
            MinNoticeHours = settings.MinNoticeHours, MaxAdvanceDays = settings.MaxAdvanceDays,
            ContactEmail = settings.ContactEmail ?? org.ContactEmail, ContactPhone = settings.ContactPhone ?? org.ContactPhone,
            PaymentHandling = settings.PaymentHandling.ToString(), ManualPay = ManualPayOf(settings),
            Discounts = await _discounts.AutoAsync(org.Id, cancellationToken),
            Offers = offers.Select(o => new PublicBookingOfferDto
            {
                Id = o.Id, Name = o.Name, Description = o.Description,
                DurationMinutes = o.DurationMinutes, PriceMinor = o.PriceMinor,
                PayMode = payable ? o.PayMode.ToString() : AssessBookingPayMode.None.ToString(),
                DueNowMinor = payable ? DueNow(o) : 0,
                Images = o.Images.OrderBy(i => i.SortOrder).Select(i => i.Url).ToList()
            }).ToList(),
            Fields = fields.Select(ToDto).ToList()
        };
        return SitOutcome<PublicBookingPageDto>.Success(evt);
    }
}
