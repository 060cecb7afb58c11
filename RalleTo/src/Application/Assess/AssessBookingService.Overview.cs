/*
 * Reads an organization's booking offers and builds a dashboard summary of its booking setup.
 * OffersAsync returns the non-deleted offers with their images, ordered by sort order and then
 * creation time. OverviewAsync combines stored settings, plan entitlements, counts and payment
 * readiness into one DTO, awaiting each database query in turn on the shared context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public partial class AssessBookingService : IAssessBookingService
{
    public async Task<IReadOnlyList<BookingOfferDto>> OffersAsync(Guid organizationId, CancellationToken cancellationToken)
    {
        // The results are only read and mapped, so they are not tracked; Include brings each
        // offer's images back in the same query.
        var offers = await _db.AssessBookingOffers.AsNoTracking()
            .Include(o => o.Images)
            .Where(o => o.OrganizationId == organizationId && o.DeletedAt == null)
            .OrderBy(o => o.SortOrder)
            .ThenBy(o => o.CreatedAt)
            .ToListAsync(cancellationToken);
        return offers.Select(ToDto).ToList();
    }


    public async Task<AssessBookingOverviewDto> OverviewAsync(Guid organizationId, CancellationToken cancellationToken)
    {
        var settings = await SettingsAsync(organizationId, false, cancellationToken);
        var entitlements = await AssessEntitlements.ForAsync(_db, organizationId, cancellationToken);
        // FirstAsync throws if no organization has this id.
        var slug = await _db.AssessOrganizations.AsNoTracking().Where(o => o.Id == organizationId).Select(o => o.Slug).FirstAsync(cancellationToken);
        var smsBalance = await _db.AssessOrganizations.AsNoTracking().Where(o => o.Id == organizationId).Select(o => o.SmsCreditBalance).FirstAsync(cancellationToken);
        var monthStart = MonthStart();
        var overview = new AssessBookingOverviewDto
        {
            Settings = ToDto(settings),
            Enabled = entitlements.Bookings,
            MaxOffers = entitlements.MaxBookingOffers,
            MaxBookingsPerMonth = entitlements.MaxBookingsPerMonth
        };
        overview.OfferCount = await _db.AssessBookingOffers.CountAsync(o => o.OrganizationId == organizationId && o.DeletedAt == null, cancellationToken);
        // Bookings cancelled by either side are left out of the monthly count, so they do not use
        // up the MaxBookingsPerMonth allowance; every other status created since monthStart
        // counts.
        overview.BookingsThisMonth = await _db.AssessBookings.CountAsync(b => b.OrganizationId == organizationId && b.CreatedAt >= monthStart && b.Status != AssessBookingStatus.CancelledByClient && b.Status != AssessBookingStatus.CancelledByOrganiser, cancellationToken);
        overview.PublicUrl = $"{_baseUrl}/book/{slug}";
        // Because && short-circuits, terms acceptance is only queried when the plan allows
        // payments.
        overview.CanTakePayments = entitlements.Payments && await TermsAcceptedAsync(organizationId, cancellationToken);
        // Payments can be collected in two ways: manual handling that ManualReady accepts, or
        // Renvovex handling with the same entitlement and terms checks as above.
        overview.CanCollectPayments = ManualReady(settings) || (settings.PaymentHandling == AssessBookingPaymentHandling.Renvovex && entitlements.Payments && await TermsAcceptedAsync(organizationId, cancellationToken));
        overview.SmsBalance = smsBalance;
        overview.HasHours = await _db.AssessBookingHours.AnyAsync(h => h.OrganizationId == organizationId, cancellationToken);
        overview.HasActiveOffer = await _db.AssessBookingOffers.AnyAsync(o => o.OrganizationId == organizationId && o.DeletedAt == null && o.IsActive, cancellationToken);
        return overview;
    }
}
