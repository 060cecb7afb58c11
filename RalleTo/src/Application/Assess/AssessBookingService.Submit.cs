using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public partial class AssessBookingService : IAssessBookingService
{
    private async Task<Made> SubmitAsync(AssessOrganization org, CoreInput input, List<Guid> ids,
        string name, string? phone, string? note, CancellationToken ct)
    {
        Made? failed = null;
        AssessBookingSettings settings = await SettingsAsync(org.Id, track: true, ct);
        AssessEntitlements entitlements = await AssessEntitlements.ForAsync(_db, org.Id, ct);
        if (!entitlements.Bookings) failed = new(null, null, "This organiser is not taking bookings right now.", 409);
        else if (input.Public && !settings.IsOpen) failed = new(null, null, "This organiser is not taking bookings right now.", 409);
        // Asked only when the organiser turned it on, and by the public form alone: the organiser creating
        // a booking for someone on the phone already has one in hand.
        else if (input.Public && settings.RequirePhone && phone == null)
            failed = new(null, null, "Enter a phone number the organiser can reach you on.", 400);
        else
        {
            // The offers a booking may be for, and only while priced: this is where a page's stored prices are
            // thrown away, so a stale page can never take a payment at an old price. A vendor can still
            // file a booking for an offer they have deactivated.
            List<AssessBookingOffer> offers = await _db.AssessBookingOffers.AsNoTracking()
                .Where(o => o.OrganizationId == org.Id && ids.Contains(o.Id)
                    && o.DeletedAt == null && (o.IsActive || !input.Public)).ToListAsync(ct);
            // A count mismatch means an id was deleted, inactive on the public form, or belongs to
            // another organisation. A repeated id also lands here, since the query returns each
            // offer only once.
            if (offers.Count != ids.Count)
                failed = new(null, null, "One of those services is no longer offered. Refresh and choose again.", 409);
            else
            {
                // Rebuilds the offers in the caller's order from the single unordered query, so
                // index i here matches discount.PerLine[i], dues[i] and each line's SortOrder.
                // Because the count check above already passed, First always finds a match.
                List<AssessBookingOffer> chosen = ids.Select(i => offers.First(o => o.Id == i)).ToList();
                DateTimeOffset monthStart = MonthStart();
                // Bookings created since the start of the month count toward the plan limit unless
                // they have Expired, so a held booking still counts while it waits for payment.
                if (entitlements.MaxBookingsPerMonth is { } limit && await _db.AssessBookings.CountAsync(
                        b => b.OrganizationId == org.Id && b.CreatedAt >= monthStart
                          && (int)b.Status != (int)AssessBookingStatus.Expired, ct) >= limit)
                    failed = new(null, null, input.Public
                        ? "This organiser is not taking more bookings this month." : $"Your plan allows {limit} bookings a month.", 409);
                else
                {
                    DiscountResolution discount = await _discounts.ResolveAsync(org.Id,
                        chosen.Select(o => new DiscountLine(o.Id, Discountable(o))).ToList(),
                        input.DiscountCode, input.Email, phone, input.Public, ct);
                    if (discount.Error != null) failed = new(null, null, discount.Error, discount.Status);
                    else
                    {
                        bool manual = settings.PaymentHandling == AssessBookingPaymentHandling.Organiser;
                        AssessCurrency.Rules currency = AssessCurrency.ForCountry(org.Country);
                        // Only bookings with the Public source owe money now. A booking keyed in
                        // by the organiser gets all-zero dues, so it never needs payment readiness
                        // and is stored as Confirmed.
                        long[] dues = input.Source == AssessBookingSource.Online
                            ? LineDues(chosen, discount.PerLine, manual, currency.MinPriceMinor)
                            : new long[chosen.Count];
                        long dueNow = dues.Sum();
                        // Once a tenant takes online due-now money, Assess requires its shared terms
                        // acknowledgement before the hold is created.
                        if (dueNow > 0 && manual && !ManualReady(settings))
                            failed = new(null, null, "This organiser is not taking payments right now.", 409);
                        else if (dueNow > 0 && !manual && (!entitlements.Payments || !await TermsAcceptedAsync(org.Id, ct)))
                            // payment is the gate, not a re-acceptance: the register's terms are one
                            // agreement across every surface, so handling money here with none of them in
                            // force is the only state this forbids.
                            failed = new(null, null, "This organiser is not taking payments right now.", 409);
                        else if (dueNow > 0 && !manual && dueNow > currency.MaxPriceMinor)
                            failed = new(null, null, "That is more than can be paid online at once. Choose fewer services.", 409);
                        else
                        {
                            // The hold applies only to money taken online now: a manual booking creates no
                            // gateway hold.
                            bool online = dueNow > 0 && !manual;

                            // The booking form's own questions, resolved to one value each before anything is
                            // stored, and all before the slot is checked: a well-placed booking with a blank
                            // required answer never reaches payment.
                            List<AssessBookingAnswer> answers = [];
                            foreach (AssessBookingField field in await _db.AssessBookingFields.AsNoTracking()
                                         .Where(f => f.OrganizationId == org.Id).OrderBy(f => f.SortOrder).ToListAsync(ct))
                            {
                                // An answer made only of whitespace is treated as blank. Unknown
                                // field ids in the input are ignored, and only the first answer
                                // given for a field is used.
                                string value = input.Answers.FirstOrDefault(a => a.FieldId == field.Id)?.Value?.Trim() ?? "";
                                if (value.Length == 0)
                                {
                                    // A vendor keying the booking in may leave a question out — it is
                                    // required of the public form, which is who it is there to ask.
                                    if (field.IsRequired && input.Public)
                                        return new Made(null, null, $"{field.Label} is required.", 400);
                                    // A skipped optional question stores no answer row, so
                                    // SortOrder stays dense across the answers that are kept.
                                    continue;
                                }
                                string? invalid = ValidateAnswer(field, value);
                                // These returns leave before SaveChanges, so nothing here is
                                // written on a bad answer.
                                if (invalid != null) return new Made(null, null, invalid, 400);
                                answers.Add(new AssessBookingAnswer
                                {
                                    SortOrder = answers.Count, Label = field.Label, Value = value
                                });
                            }

                            int minutes = chosen.Sum(o => o.DurationMinutes);
                            // Only the largest buffer among the chosen offers is used; buffers are
                            // not summed.
                            int buffer = chosen.Max(o => o.BufferMinutes);
                            TimeZoneInfo zone = AssessBookingSlots.Zone(settings.TimeZone);
                            DateTimeOffset now = DateTimeOffset.UtcNow;
                            DateTimeOffset start = input.StartsAt.ToUniversalTime();
                            // Busy time is fetched a day either side of the start, so a booking or
                            // time off that begins the day before and runs into this slot still
                            // counts. Guid.Empty is passed as the booking to leave out, as none
                            // exists yet.
                            List<BookingBusy> busy = await BusyAsync(org.Id, start.AddDays(-1), start.AddDays(1), Guid.Empty, ct);
                            List<BookingWindow> windows = await WindowsAsync(org.Id, ct);
                            if (!input.Override && !AssessBookingSlots.IsFree(start, minutes, buffer, settings.SlotStepMinutes,
                                    windows, busy, zone, now, settings.MinNoticeHours, settings.MaxAdvanceDays))
                                failed = new(null, null, "That time is no longer free. Please choose another.", 409);
                            else if (input.Override && busy.Any(b => start < b.Until && b.From < start.AddMinutes(minutes + buffer)))
                                failed = new(null, null, "That time overlaps another booking or time off.", 409);
                            else
                            {
                                AssessBooking booking = new()
                                {
                                    OrganizationId = org.Id,
                                    Code = await NewCodeAsync(org.Id, ct),
                                    Status = online ? AssessBookingStatus.PendingPayment : AssessBookingStatus.Confirmed,
                                    Source = input.Source,
                                    Name = name, Email = input.Email.Trim(), Phone = phone, Note = note,
                                    StartsAt = start, EndsAt = start.AddMinutes(minutes),
                                    BlockedUntil = start.AddMinutes(minutes + buffer),
                                    SubtotalMinor = chosen.Sum(o => o.PriceMinor),
                                    DiscountMinor = discount.Amount,
                                    DiscountId = discount.Discount?.Id,
                                    DiscountLabel = discount.Label?.Length > 120 ? discount.Label[..120] : discount.Label,
                                    ClientKey = AssessBookingDiscountEngine.ClientKey(input.Email),
                                    TotalMinor = chosen.Sum(o => o.PriceMinor) - discount.Amount,
                                    DueNowMinor = dueNow,
                                    HoldExpiresAt = online ? now.Add(HoldLife) : null,
                                };
                                for (int i = 0; i < chosen.Count; i++)
                                {
                                    AssessBookingOffer o = chosen[i];
                                    booking.Lines.Add(new AssessBookingLine
                                    {
                                        OfferId = o.Id, Name = o.Name, DurationMinutes = o.DurationMinutes,
                                        BufferMinutes = o.BufferMinutes, PriceMinor = o.PriceMinor,
                                        IsBookingFee = o.PayMode == AssessBookingPayMode.BookingFee,
                                        DiscountMinor = discount.PerLine[i], DueNowMinor = dues[i], SortOrder = i
                                    });
                                }
                                // The redemption points at booking.Id before saving; it is stored
                                // in the same SaveChanges as the booking.
                                if (discount.Discount != null)
                                    _db.AssessBookingDiscountRedemptions.Add(new AssessBookingDiscountRedemption
                                    {
                                        OrganizationId = org.Id,
                                        DiscountId = discount.Discount.Id,
                                        BookingId = booking.Id,
                                        ClientKey = booking.ClientKey,
                                        Phone = phone,
                                        AmountMinor = discount.Amount,
                                    });
                                foreach (AssessBookingAnswer answer in answers)
                                    booking.Answers.Add(answer);
                                _db.AssessBookings.Add(booking);
                                // Bumped in the same SaveChanges as the booking, so a page's known
                                // revision and the new booking are stored together or not at all.
                                settings.Revision++; // what the page is known as has changed
                                await _db.SaveChangesAsync(ct);
                                return new Made(booking, settings, null, 200);
                            }
                        }
                    }
                }
            }
        }

        // Every branch that leaves failed null returns early, so reaching this point always means
        // one of the checks set it.
        return failed!;
    }
}
