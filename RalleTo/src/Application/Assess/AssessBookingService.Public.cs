/*
 * Handles the public side of an organisation's bookings: moving and cancelling an existing
 * booking, serving the booking page and its free times behind an optional cache, taking a new
 * online booking, and showing a booking reached by its link token. Move and cancel run their
 * checks and writes inside a delegate given to RetryAsync, pass the outcome out through captured
 * locals, and send email after the retry has returned. Free times are worked out by
 * AssessBookingSlots from the organisation's windows and its busy intervals, and a move leaves the
 * booking itself out of busy. Links carry a token made and read with Key, and CreateAsync hands
 * one out for a confirmed booking.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// <summary>
/// Assess's booking page, its settings, and its public booking API.
///
/// A person picks services, sees real times for their length, gives their details, and their
/// booking is there in the register.
///
/// Availability is arithmetic, not a table of slots. Hours in which that kind of
/// booking can happen, minus time off, minus everything already booked and not yet
/// over, minus a buffer. Asked again, the answer is the same.
///
/// Cancelling and moving a booking are both done by the link in the person's email,
/// and both are checked here rather than in the database because the rules belong
/// to the organisation's settings and can differ from one to the next: whether
/// online changes are allowed at all, how long before the appointment they stop
/// being allowed, and how many times one booking may be moved.
/// </summary>
public partial class AssessBookingService : IAssessBookingService
{
    /// <summary>
    /// Moves a confirmed booking to another time.
    ///
    /// A move by the person counts towards the limit on how often one booking may be moved.
    /// </summary>
    private async Task<Moved> MoveCoreAsync(AssessOrganization org, Guid bookingId, DateTimeOffset startsAt,
        bool byClient, bool allowOverride, CancellationToken cancellationToken)
    {
        // These locals are written inside the retried delegate and read once the retry has
        // returned, which lets a refusal by a rule be told apart from an attempt that never saved.
        Moved? failed = null;
        AssessBooking? result = null;
        AssessBookingSettings? settingsOut = null;
        var before = DateTimeOffset.MinValue;

        // The delegate returns true once its save has gone through and false when a rule stops the
        // move, with the reason left in failed.
        await RetryAsync(async cancel =>
        {
            // Clears a refusal left by an earlier attempt, so only the last attempt's verdict is
            // reported.
            failed = null;
            // Settings and booking are both tracked because both change and go out in the same
            // SaveChangesAsync.
            var settings = await SettingsAsync(org.Id, track: true, cancel);
            var booking = await LoadAsync(org.Id, bookingId, track: true, cancel);
            if (booking is null)
            {
                failed = new Moved(null, "Booking not found.", 404);
                return false;
            }
            if (booking.Status != AssessBookingStatus.Confirmed)
            {
                failed = new Moved(null, "Only a confirmed booking can be moved.", 409);
                return false;
            }

            var now = DateTimeOffset.UtcNow;
            if (byClient)
            {
                if (!settings.AllowClientReschedule)
                {
                    failed = new Moved(null, "The organiser does not allow bookings to be moved online.", 403);
                    return false;
                }
                // With a 24 hour cutoff and an appointment at 10:00 Friday, the move is refused
                // from just after 10:00 Thursday; at exactly 10:00 Thursday it is still allowed.
                if (now > booking.StartsAt.AddHours(-settings.ClientRescheduleCutoffHours))
                {
                    failed = new Moved(null, "It is too close to your appointment to move it online.", 403);
                    return false;
                }
                // RescheduleCount grows only for moves made by the person, so moves by the
                // organiser never use up this limit; with a maximum of 2, a booking already moved
                // twice is refused.
                if (booking.RescheduleCount >= settings.MaxClientReschedules)
                {
                    failed = new Moved(null, "This booking has already been moved as many times as allowed.", 403);
                    return false;
                }
            }

            // The booking's own time is left out of what is busy, so it does not block itself.
            // An override only checks that no other booking overlaps the new time.
            var minutes = booking.Lines.Sum(l => l.DurationMinutes);
            // The buffer is the largest of the lines' buffers, not their sum, and the empty case
            // returns 0 because Max throws on an empty sequence. Lines of 30 and 45 minutes with
            // buffers 10 and 15 give 75 minutes and a 15 minute buffer.
            var buffer = booking.Lines.Count == 0 ? 0 : booking.Lines.Max(l => l.BufferMinutes);
            var zone = AssessBookingSlots.Zone(settings.TimeZone);
            // The new start is held in UTC from here on, whatever offset the caller sent.
            var start = startsAt.ToUniversalTime();

            // Busy time is fetched a day either side of the new start, with this booking's own id
            // passed as the one to leave out.
            var busy = await BusyAsync(org.Id, start.AddDays(-1), start.AddDays(1), exclude: booking.Id, cancel);
            var windows = await WindowsAsync(org.Id, cancel);
            // The override test is a half-open overlap: busy 10:00 to 11:00 and a new start of
            // 11:00 do not clash, because 11:00 < 11:00 is false. Opening hours, notice and the
            // advance limit are not applied on this path.
            var free = allowOverride
                ? !busy.Any(x => start < x.Until && x.From < start.AddMinutes(minutes + buffer))
                : AssessBookingSlots.IsFree(start, minutes, buffer, settings.SlotStepMinutes, windows, busy,
                    zone, now, settings.MinNoticeHours, settings.MaxAdvanceDays);
            if (!free)
            {
                failed = new Moved(null, "That time is no longer free. Please choose another.", 409);
                return false;
            }

            before = booking.StartsAt;
            booking.StartsAt = start;
            // EndsAt leaves the buffer out and BlockedUntil includes it: a 09:00 start with 75
            // minutes and a 15 minute buffer ends at 10:15 and blocks until 10:30.
            booking.EndsAt = start.AddMinutes(minutes);
            booking.BlockedUntil = start.AddMinutes(minutes + buffer);
            if (byClient) booking.RescheduleCount++;
            // The reminder was sent for the time the booking had, so another may now be due.
            booking.ReminderSentAt = null;
            booking.UpdatedAt = now;
            // The revision increase and the booking change are saved together by the single
            // SaveChangesAsync below.
            settings.Revision++;

            await _db.SaveChangesAsync(cancel);
            result = booking;
            settingsOut = settings;
            return true;
        }, cancellationToken);

        // A refusal from the last attempt wins. With no refusal and no saved booking, the retry
        // ended without a save and the time is reported as taken.
        if (failed is not null) return failed;
        if (result is null) return new Moved(null, "That time was just taken. Please choose another.", 409);

        // The email goes out after the retry has returned, so a repeated attempt cannot send it
        // more than once.
        await SendMovedAsync(result, org, settingsOut!, cancellationToken);
        return new Moved(result, null, MaxBlocks);
    }

    /// <summary>
    /// The target status is passed in by the caller, and refund asks for money back, which is acted
    /// on only when something was paid.
    /// </summary>
    private async Task<Cancelled> CancelCoreAsync(AssessOrganization org, Guid bookingId, AssessBookingStatus to,
        string? reason, bool refund, CancellationToken cancellationToken)
    {
        Cancelled? failed = null;
        AssessBooking? result = null;
        AssessBookingSettings? settingsOut = null;

        await RetryAsync(async cancel =>
        {
            failed = null;
            var settings = await SettingsAsync(org.Id, track: true, cancel);
            var booking = await LoadAsync(org.Id, bookingId, track: true, cancel);
            if (booking is null)
            {
                failed = new Cancelled(null, "Booking not found.", 404);
                return false;
            }

            // A booking whose status is not in Active is refused, so cancelling twice gives a 409
            // rather than a second write.
            if (!Active.Contains(booking.Status))
            {
                failed = new Cancelled(null, "This booking is already over or cancelled.", 409);
                return false;
            }

            // The window applies to the person, not to the organiser with the same link.
            var now = DateTimeOffset.UtcNow;
            // The settings' checks bind only a person cancelling a confirmed booking. A booking in
            // any other active status, or a cancellation with another target status, skips them.
            if (to == AssessBookingStatus.CancelledByClient && booking.Status == AssessBookingStatus.Confirmed)
            {
                if (!settings.AllowClientCancel)
                {
                    failed = new Cancelled(null, "The organiser does not allow bookings to be cancelled online.", 403);
                    return false;
                }
                if (now > booking.StartsAt.AddHours(-settings.ClientCancelCutoffHours))
                {
                    failed = new Cancelled(null, "It is too close to your appointment to cancel it online.", 403);
                    return false;
                }
            }

            booking.Status = to;
            booking.CancelledAt = now;
            booking.CancelReason = reason;
            // The hold is cleared so a cancelled booking keeps no hold expiry.
            booking.HoldExpiresAt = null;
            booking.UpdatedAt = now;

            // The vouchers used by this booking are given back in the same write.
            await AssessBookingDiscountService.ReleaseAsync(_db, booking.Id, cancel);

            settings.Revision++;
            await _db.SaveChangesAsync(cancel);
            result = booking;
            settingsOut = settings;
            return true;
        }, cancellationToken);

        if (failed is not null) return failed;
        if (result is null) return new Cancelled(null, "Please try again.", 409);

        // PaidMinor is in minor units, so a refund is reported only when at least one unit was
        // paid and the caller asked for it.
        await SendCancelledAsync(result, org, settingsOut!, refund && result.PaidMinor > 0, cancellationToken);
        return new Cancelled(new BookingCancelOutcome
        {
            BookingId = result.Id,
            OrganizationId = org.Id,
            Refund = refund && result.PaidMinor > 0,
            Booking = Row(result),
        }, null, MaxBlocks);
    }

    private async Task<AssessOrganization?> FindPublicOrgAsync(string organisation, CancellationToken ct)
    {
        // The slug is trimmed and lower-cased, so "  Studio " looks up "studio". An empty slug
        // returns null without a query, and only an Approved organisation is found.
        var slug = (organisation ?? "").Trim().ToLowerInvariant();
        if (slug.Length == 0) return null;
        return await _db.AssessOrganizations.AsNoTracking()
            .Include(o => o.AssessPlan)
            .FirstOrDefaultAsync(o => o.Slug == slug && o.Status == AssessOrganizationStatus.Approved, ct);
    }

    /// <summary>
    /// Looked up by id with no status filter, unlike the slug lookup used for public pages.
    /// </summary>
    private async Task<AssessOrganization?> LoadOrgAsync(Guid organizationId, CancellationToken ct)
        => await _db.AssessOrganizations.AsNoTracking()
            .Include(o => o.AssessPlan)
            .FirstOrDefaultAsync(o => o.Id == organizationId, ct);

    public async Task<SitOutcome<PublicBookingPageDto>> PageAsync(string organisation, CancellationToken cancellationToken = default)
    {
        // Normalised exactly as FindPublicOrgAsync does, so the cache key matches the organisation
        // the page is built for.
        var slug = (organisation ?? string.Empty).Trim().ToLowerInvariant();

        // A fetch from cache. A miss builds the answer normally; the page is only remembered when it was built.
        if (_cache is not null && slug.Length > 0)
        {
            var hit = await _cache.GetAsync<PublicBookingPageDto>(PageKey(slug), cancellationToken);
            if (hit is not null) return SitOutcome<PublicBookingPageDto>.Success(hit);
        }

        // A failed build is returned as it is and never stored, so a 404 is not remembered.
        var built = await BuildPageAsync(organisation, cancellationToken);

        if (_cache is not null && built.Ok)
        {
            var data = built.Data;
            if (data is not null)
                await _cache.SetAsync(PageKey(slug), data, PageCacheLife, cancellationToken);
        }
        return built;
    }

    public async Task<SitOutcome<PublicSlotsDto>> SlotsAsync(string organisation, IReadOnlyList<Guid> offerIds,
        DateOnly from, DateOnly to, CancellationToken cancellationToken = default)
    {
        var slug = (organisation ?? string.Empty).Trim().ToLowerInvariant();
        // The key covers the slug, the chosen services and the date range, and an empty slug means
        // the cache is neither read nor written.
        var key = slug.Length > 0 ? SlotsKey(slug, offerIds, from, to) : null;

        if (_cache is not null && key is not null)
        {
            var hit = await _cache.GetAsync<PublicSlotsDto>(key, cancellationToken);
            if (hit is not null) return SitOutcome<PublicSlotsDto>.Success(hit);
        }

        var built = await BuildSlotsAsync(organisation, offerIds, from, to, cancellationToken);

        if (_cache is not null && key is not null && built.Ok)
        {
            var data = built.Data;
            if (data is not null)
                await _cache.SetAsync(key, data, SlotsCacheLife, cancellationToken);
        }
        return built;
    }

    private async Task<SitOutcome<PublicSlotsDto>> BuildSlotsAsync(string organisation, IReadOnlyList<Guid> offerIds,
        DateOnly from, DateOnly to, CancellationToken cancellationToken)
    {
        var org = await FindPublicOrgAsync(organisation, cancellationToken);
        if (org is null) return SitOutcome<PublicSlotsDto>.Fail(404, "This address does not lead to a booking page.");

        var settings = await SettingsAsync(org.Id, false, cancellationToken);
        // A closed page, or a plan without bookings, gives a success with no days rather than an
        // error, carrying only the time zone.
        if (!settings.IsOpen || !AssessEntitlements.From(org, org.AssessPlan, false).Bookings)
            return SitOutcome<PublicSlotsDto>.Success(new PublicSlotsDto { TimeZone = settings.TimeZone });

        // Duplicate ids are removed first. Anything outside one to ten distinct services gets the
        // same 400, including more than ten.
        var ids = offerIds.Distinct().ToList();
        if (ids.Count == 0 || ids.Count > 10)
            return SitOutcome<PublicSlotsDto>.Fail(400, "Choose at least one service.");

        var picked = await _db.AssessBookingOffers.AsNoTracking()
            .Where(o => o.OrganizationId == org.Id && ids.Contains(o.Id) && o.DeletedAt == null && o.IsActive)
            .ToListAsync(cancellationToken);
        // A count mismatch covers any id that is unknown, belongs to another organisation, is
        // deleted or is inactive.
        if (picked.Count != ids.Count) return SitOutcome<PublicSlotsDto>.Fail(409, "One of those services is no longer offered.");

        // Durations add up while the buffer is the largest one, matching how a move works them
        // out. Guid.Empty is passed as the booking to leave out, where a move passes the booking's
        // own id.
        var days = await SlotDaysAsync(org.Id, settings, picked.Sum(o => o.DurationMinutes),
            picked.Max(o => o.BufferMinutes), from, to, Guid.Empty, cancellationToken);
        return SitOutcome<PublicSlotsDto>.Success(days);
    }
    /// <summary>The free slots over a range of days</summary>
    private async Task<PublicSlotsDto> SlotDaysAsync(Guid organizationId, AssessBookingSettings settings,
        int minutes, int buffer, DateOnly from, DateOnly to, Guid exclude, CancellationToken ct)
    {
        // A range ending before it starts shrinks to one day, and a longer span is capped at from
        // plus 31 days: 1 March to 30 April becomes 1 March to 1 April.
        if (to < from) to = from;
        if (to.DayNumber - from.DayNumber > 31) to = from.AddDays(31);

        var zone = AssessBookingSlots.Zone(settings.TimeZone);
        var windows = await WindowsAsync(organizationId, ct);
        // Busy time is fetched a day before the first local day and two days past the last, so
        // bookings and buffers near the edges of the range are still counted.
        var busy = await BusyAsync(organizationId, AssessBookingSlots.At(from, 0, zone).AddDays(-1),
            AssessBookingSlots.At(to, 0, zone).AddDays(2), exclude, ct);

        var free = AssessBookingSlots.Free(from, to, minutes, buffer, settings.SlotStepMinutes, windows, busy,
            zone, DateTimeOffset.UtcNow, settings.MinNoticeHours, settings.MaxAdvanceDays);

        // Slots are grouped by their date in the organisation's zone, not the UTC date: in a UTC+2
        // zone, 23:30 UTC on 4 May lands on 5 May. Days and times within each day are sorted, and
        // dates use the invariant yyyy-MM-dd form.
        var days = free
            .GroupBy(s => DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(s, zone).DateTime))
            .OrderBy(g => g.Key)
            .Select(g => new PublicSlotDayDto
            {
                Date = g.Key.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                Times = g.OrderBy(s => s).ToList(),
            })
            .ToList();

        return new PublicSlotsDto { TimeZone = settings.TimeZone, TotalMinutes = minutes, Days = days };
    }

    public async Task<SitOutcome<CreatedBookingDto>> CreateAsync(string organisation, CreateBookingRequest request,
        CancellationToken cancellationToken = default)
    {
        var org = await FindPublicOrgAsync(organisation, cancellationToken);
        if (org is null) return SitOutcome<CreatedBookingDto>.Fail(404, "This address does not lead to a booking page.");

        // The email is trimmed before the checks: empty is refused first, then anything over 256
        // characters or not matching EmailPattern.
        var email = (request.Email ?? string.Empty).Trim();
        if (email.Length == 0) return SitOutcome<CreatedBookingDto>.Fail(400, "Enter your email address. Your confirmation is sent there.");
        if (email.Length > 256 || !EmailPattern.IsMatch(email)) return SitOutcome<CreatedBookingDto>.Fail(400, "That email address is not valid.");

        // Missing offer and answer lists become empty lists, so CreateCoreAsync never receives
        // null for them.
        var made = await CreateCoreAsync(org, new CoreInput(request.OfferIds ?? new List<Guid>(),
            request.StartsAt, request.Name ?? string.Empty, email, request.Phone, request.Note,
            request.Answers ?? new List<BookingAnswerInput>(), AssessBookingSource.Online, false,
            Public: true, DiscountCode: request.DiscountCode), cancellationToken);

        if (made.Error is not null)
            return SitOutcome<CreatedBookingDto>.Fail(made.Status, made.Error);

        var booking = made.Booking!;
        // A booking still waiting for payment gets neither a confirmation email nor a link token
        // here.
        if (booking.Status == AssessBookingStatus.PendingPayment)
            return SitOutcome<CreatedBookingDto>.Success(new CreatedBookingDto
            {
                BookingId = booking.Id,
                Status = booking.Status.ToString(),
                NeedsPayment = true,
            });

        // Only a confirmed booking is emailed and given a token made from its id and Key.
        await SendConfirmedAsync(booking, org, made.Settings!, true, cancellationToken, true);
        return SitOutcome<CreatedBookingDto>.Success(new CreatedBookingDto
        {
            BookingId = booking.Id,
            Token = AssessBookingToken.Make(booking.Id, Key),
            Status = booking.Status.ToString(),
        });
    }

    private async Task<AssessBooking?> FindByTokenAsync(string token, bool track, CancellationToken ct)
    {
        // An unreadable token gives null. The booking is then found by id alone, with its lines
        // and answers, and with no filter on organisation.
        if (AssessBookingToken.Read(token, Key) is not { } id) return null;
        IQueryable<AssessBooking> q = _db.AssessBookings.Include(b => b.Lines).Include(b => b.Answers);
        if (!track) q = q.AsNoTracking();
        return await q.FirstOrDefaultAsync(b => b.Id == id, ct);
    }

    public async Task<SitOutcome<PublicBookingDto>> ByTokenAsync(string token, CancellationToken cancellationToken = default)
    {
        // Read untracked, since showing the booking changes nothing.
        var booking = await FindByTokenAsync(token, false, cancellationToken);
        if (booking is null) return SitOutcome<PublicBookingDto>.Fail(404, "This booking link is not valid.");
        return SitOutcome<PublicBookingDto>.Success(await ToPublicAsync(booking, cancellationToken));
    }

    private async Task<PublicBookingDto> ToPublicAsync(AssessBooking booking, CancellationToken ct)
    {
        var org = await LoadOrgAsync(booking.OrganizationId, ct);
        var settings = await SettingsAsync(org.Id, false, ct);
        var ent = AssessEntitlements.From(org, org.AssessPlan, false);

        var now = DateTimeOffset.UtcNow;
        // Upcoming needs both a future start and Confirmed status, and every option below depends
        // on it.
        var upcoming = booking.StartsAt > now && booking.Status == AssessBookingStatus.Confirmed;
        // The cutoff is inclusive here, as in CancelCoreAsync, which refuses only when now is
        // strictly past it, so the shown options match what would be accepted.
        var canCancel = upcoming && settings.AllowClientCancel &&
                        now <= booking.StartsAt.AddHours(-settings.ClientCancelCutoffHours);
        var canMove = upcoming && settings.AllowClientReschedule &&
                      now <= booking.StartsAt.AddHours(-settings.ClientRescheduleCutoffHours) &&
                      booking.RescheduleCount < settings.MaxClientReschedules;

        // Where the booking can no longer be changed online, the person is told whom to contact.
        string? notice = null;
        // The notice appears when either change is closed. The settings' phone and email take
        // precedence over the organisation's, blank ones are dropped, and the organisation name is
        // the last fallback.
        if (upcoming && (!canCancel || !canMove))
        {
            var who = string.Join(" or ", new[] { settings.ContactPhone ?? org.ContactPhone, settings.ContactEmail ?? org.ContactEmail }.Where(s => !string.IsNullOrWhiteSpace(s)));
            notice = "To change or cancel this booking, contact " + (who.Length > 0 ? who : org.Name) + ".";
        }

        return new PublicBookingDto
        {
            Currency = AssessCurrency.CodeFor(org.Country),
            OrganisationName = org.Name,
            OrganisationSlug = org.Slug,
            LogoUrl = org.LogoUrl,
            BannerUrl = ent.Banner ? org.BannerUrl : null,
            BrandColor = string.IsNullOrEmpty(org.BrandColor) || !ent.CustomColour ? null : org.BrandColor,
            TimeZone = settings.TimeZone,
            Code = booking.Code,
            Status = booking.Status.ToString(),
            Name = booking.Name,
            StartsAt = booking.StartsAt,
            EndsAt = booking.EndsAt,
            SubtotalMinor = booking.SubtotalMinor > 0 ? booking.SubtotalMinor : booking.TotalMinor,
            DiscountMinor = booking.DiscountMinor,
            DiscountLabel = booking.DiscountLabel,
            TotalMinor = booking.TotalMinor,
            PaidMinor = booking.PaidMinor,
            Upcoming = upcoming,
            Lines = booking.Lines.OrderBy(l => l.SortOrder).Select(l => new BookingLineDto
            {
                Name = l.Name,
                DurationMinutes = l.DurationMinutes,
                PriceMinor = l.PriceMinor,
                DiscountMinor = l.DiscountMinor,
                DueNowMinor = l.DueNowMinor,
                IsBookingFee = l.IsBookingFee,
            }).ToList(),
            CanCancel = canCancel,
            CanReschedule = canMove,
            Notice = notice,
            PaymentDueMinor = upcoming && settings.PaymentHandling == AssessBookingPaymentHandling.Organiser
                ? Math.Max(0, booking.DueNowMinor - booking.PaidMinor)
                : 0,
            ManualPay = upcoming && settings.PaymentHandling == AssessBookingPaymentHandling.Organiser ? ManualPayOf(settings) : null,
            ContactEmail = settings.ContactEmail ?? org.ContactEmail,
            ContactPhone = settings.ContactPhone ?? org.ContactPhone,
            ConfirmationMessage = settings.ConfirmationMessage,
        };
    }
}
