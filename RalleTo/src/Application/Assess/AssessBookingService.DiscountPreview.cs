/*
 * Prices a chosen set of an organisation's active offers for a public booking page and removes a
 * stored image from an offer. The preview loads the offers, asks the discount resolver for one
 * reduction per line, and works out the amount due now. Image removal deletes the database row
 * before the stored file.
 */
using System.Net.Mail;
using System.Security.Cryptography;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess
{
    public partial class AssessBookingService : IAssessBookingService
    {
        public async Task<SitOutcome<DiscountPreviewDto>> PreviewDiscountAsync(string organisation, DiscountCheckRequest request, CancellationToken cancellationToken = default)
        {
            var org = await FindPublicOrgAsync(organisation, cancellationToken);
            if (org == null) return SitOutcome<DiscountPreviewDto>.Fail(404, "This address does not lead to a booking page.");
            // Duplicate IDs collapse here, so a service sent twice is counted once. More than ten
            // distinct IDs gets the same 400 reply as none.
            var ids = (request.OfferIds ?? new List<Guid>()).Distinct().ToList();
            if (ids.Count == 0 || ids.Count > 10) return SitOutcome<DiscountPreviewDto>.Fail(400, "Choose at least one service.");
            var offers = await _db.AssessBookingOffers.AsNoTracking().Where(o => o.OrganizationId == org.Id && ids.Contains(o.Id) && o.DeletedAt == null && o.IsActive).ToListAsync(cancellationToken);
            // After de-duplication, any shortfall means at least one ID is unknown, inactive,
            // deleted or owned by another organisation.
            if (offers.Count != ids.Count) return SitOutcome<DiscountPreviewDto>.Fail(409, "One of those services is no longer offered.");
            // Rebuilds the offers in request order so picked[i] lines up with the resolver's
            // per-line array.
            var picked = ids.Select(id => offers.First(o => o.Id == id)).ToList();
            var settings = await SettingsAsync(org.Id, false, cancellationToken);
            var subtotal = picked.Sum(o => o.PriceMinor);
            var discount = await _discounts.ResolveAsync(org.Id, picked.Select(o => new DiscountLine(o.Id, Discountable(o))).ToList(), request.Code, null, null, false, cancellationToken);
            // On a resolver error every line gets zero discount, in an array of the same length.
            // The total is 0, so TotalMinor equals the subtotal and Message carries the error.
            var perLine = discount.Error == null ? discount.PerLine : new long[picked.Count];
            var total = discount.Error == null ? discount.Amount : 0;
            // With organiser handling, ManualReady decides. Otherwise the plan must allow payments
            // and the organisation must have accepted payment terms. When false, DueNowMinor is 0.
            var manualPayment = settings.PaymentHandling == AssessBookingPaymentHandling.Organiser
                ? ManualReady(settings)
                : AssessEntitlements.From(org, org.AssessPlan).Payments && org.PaymentTermsAcceptedAt != null;
            var dueNow = manualPayment ? LineDues(picked, perLine, settings.PaymentHandling == AssessBookingPaymentHandling.Organiser, AssessCurrency.ForCountry(org.Country).MinPriceMinor).Sum() : 0;
            return SitOutcome<DiscountPreviewDto>.Success(new DiscountPreviewDto
            {
                SubtotalMinor = subtotal,
                DiscountMinor = total,
                TotalMinor = subtotal - total,
                DueNowMinor = dueNow,
                Label = discount.Error == null ? discount.Label : null,
                ByCode = discount.ByCode,
                CodeAccepted = discount.Error == null && discount.CodeAccepted,
                Message = discount.Error ?? discount.Message,
                LineDiscounts = perLine
            });
        }

        public async Task<Result<BookingOfferDto>> RemoveOfferImageAsync(Guid organizationId, Guid id, Guid imageId, CancellationToken cancellationToken = default)
        {
            var row = await _db.AssessBookingOffers.Include(o => o.Images)
                .FirstOrDefaultAsync(o => o.Id == id && o.OrganizationId == organizationId && o.DeletedAt == null, cancellationToken);
            var image = row?.Images.FirstOrDefault(i => i.Id == imageId);
            if (row == null || image == null) return Result<BookingOfferDto>.Failure("Not found.");
            row.Images.Remove(image);
            _db.AssessBookingOfferImages.Remove(image);
            // Changes are saved before the file is deleted, so if saving throws, the stored file
            // is left in place.
            await _db.SaveChangesAsync(cancellationToken);
            if (_files != null)
                await _files.DeleteAsync(image.Url, cancellationToken);
            return Result<BookingOfferDto>.Success(ToDto(row));
        }
    }

    public readonly record struct BookingBusy(DateTimeOffset From, DateTimeOffset Until);

    public readonly record struct BookingWindow(int DayOfWeek, int StartMinute, int EndMinute);
}
