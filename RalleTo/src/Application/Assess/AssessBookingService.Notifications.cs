/*
 * Booking actions that a client reaches through a token link (listing free slots, rescheduling,
 * cancelling), together with the messages they trigger and the batch jobs that send reminders and
 * release expired holds. The public methods resolve the booking from its token and its
 * organisation, then hand off to core move and cancel routines. Those routines share one set of
 * helpers for formatting dates, money and contact details and for sending email and SMS. The batch
 * jobs each load at most MaxBlocks bookings per run and mark a booking's reminder as sent before
 * its messages go out, so a rerun does not send it twice.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using EvvoRix.Email;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public partial class AssessBookingService : IAssessBookingService
{
    public async Task<SitOutcome<PublicSlotsDto>> SlotsForBookingAsync(string token, DateOnly from, DateOnly to,
        CancellationToken cancellationToken = default)
    {
        AssessBooking? booking = await FindByTokenAsync(token, track: true, cancellationToken);
        if (booking is null) return SitOutcome<PublicSlotsDto>.Fail(404, "This booking link is not valid.");
        AssessBookingSettings settings = await SettingsAsync(booking.OrganizationId, track: true, cancellationToken);
        // Slot length is the sum of all line durations, and the buffer is the largest buffer on
        // any line. For example, lines of 30 and 45 minutes with buffers of 10 and 15 give 75
        // minutes and a 15-minute buffer. With no lines both are 0; the guard is needed because
        // Max on an empty sequence throws.
        var days = await SlotDaysAsync(
            booking.OrganizationId,
            settings,
            booking.Lines.Sum(l => l.DurationMinutes),
            booking.Lines.Count == 0 ? 0 : booking.Lines.Max(l => l.BufferMinutes),
            from,
            to,
            booking.Id,
            cancellationToken);
        return SitOutcome<PublicSlotsDto>.Success(days);
    }

    public async Task<SitOutcome<PublicBookingDto>> RescheduleAsync(string token, DateTimeOffset startsAt,
        CancellationToken cancellationToken = default)
    {
        AssessBooking? booking = await FindByTokenAsync(token, track: true, cancellationToken);
        if (booking is null) return SitOutcome<PublicBookingDto>.Fail(404, "This booking link is not valid.");
        AssessOrganization? org = await LoadOrgAsync(booking.OrganizationId, cancellationToken);
        if (org is null) return SitOutcome<PublicBookingDto>.Fail(404, "This booking link is not valid.");

        // The client path passes byClient true and allowOverride false, so the move gets no staff
        // override.
        Moved result = await MoveCoreAsync(org, booking.Id, startsAt, byClient: true,
            allowOverride: false, cancellationToken);
        // A failed move keeps the status code and message from MoveCoreAsync, so the caller sees
        // why it was refused.
        if (result.Error is not null) return SitOutcome<PublicBookingDto>.Fail(result.Status, result.Error);
        // Re-read for a fresh view after the transaction.
        booking = await FindByTokenAsync(token, track: true, cancellationToken);
        // The null-forgiving operator assumes the booking still resolves by the same token right
        // after a successful move.
        return SitOutcome<PublicBookingDto>.Success(await ToPublicAsync(booking!, cancellationToken));
    }

    public async Task<SitOutcome<BookingCancelOutcome>> CancelByClientAsync(string token, CancellationToken cancellationToken = default)
    {
        AssessBooking? booking = await FindByTokenAsync(token, track: true, cancellationToken);
        if (booking is null) return SitOutcome<BookingCancelOutcome>.Fail(404, "This booking link is not valid.");
        AssessOrganization? org = await LoadOrgAsync(booking.OrganizationId, cancellationToken);
        if (org is null) return SitOutcome<BookingCancelOutcome>.Fail(404, "This booking link is not valid.");

        // A refund is requested only when the organisation's policy is Full; every other policy
        // cancels without one.
        bool refundDue = (await SettingsAsync(org.Id, track: true, cancellationToken)).RefundPolicy ==
                         AssessBookingRefundPolicy.Full;
        Cancelled result = await CancelCoreAsync(org, booking.Id, AssessBookingStatus.CancelledByClient,
            reason: "Cancelled by the client.", refund: refundDue, cancellationToken);
        // On success the outcome from CancelCoreAsync is assumed to be set whenever Error is null.
        return result.Error is not null
            ? SitOutcome<BookingCancelOutcome>.Fail(result.Status, result.Error)
            : SitOutcome<BookingCancelOutcome>.Success(result.Outcome!);
    }

    // ---------------- helpers ----------------

    /// <summary>"Tuesday 2 June 2026, 3:00 PM" in the organisation's time zone, written out so
    /// it is unambiguous in an email or an SMS.</summary>
    private string Local(DateTimeOffset when, string zoneId)
    {
        // With zone "Europe/London", 2026-06-02T14:00Z becomes "Tuesday 2 June 2026, 3:00 PM
        // (Europe/London)". Invariant culture keeps the day and month names in English whatever
        // the server locale.
        TimeZoneInfo zone = AssessBookingSlots.Zone(zoneId);
        return TimeZoneInfo.ConvertTime(when, zone).ToString("dddd d MMMM yyyy, h:mm tt",
            System.Globalization.CultureInfo.InvariantCulture) + $" ({zoneId})";
    }

    /// <summary>
    /// A compact form for SMS, such as "Tue 2 Jun, 3:00 PM", with no zone suffix so the text stays
    /// short.
    /// </summary>
    private static string ShortWhen(DateTimeOffset when, string zoneId)
    {
        TimeZoneInfo zone = AssessBookingSlots.Zone(zoneId);
        return TimeZoneInfo.ConvertTime(when, zone).ToString("ddd d MMM, h:mm tt",
            System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Amounts are held in minor units, and the currency is chosen from the organisation's country.
    /// </summary>
    private static string Money(long minor, string? country) =>
        AssessCurrency.Format(minor, AssessCurrency.CodeFor(country));

    /// <summary>
    /// Names are joined in SortOrder so every message lists the services in the same order.
    /// </summary>
    private static string Services(AssessBooking b) =>
        string.Join(", ", b.Lines.OrderBy(l => l.SortOrder).Select(l => l.Name));

    /// <summary>An SMS segment is 160 characters; long names would split the message into
    /// several segments (and several credits) for no reason.</summary>
    private static string Trim(string text, int max) =>
        text.Length <= max ? text : text[..(max - 1)].TrimEnd() + "~";

    /// <summary>Who the client should contact when something goes wrong or they need an
    /// amendment — the booking settings' own phone and email, else the organisation's.</summary>
    private static string? Contact(AssessBookingSettings s, AssessOrganization org)
    {
        // Each value falls back separately: a settings phone with no settings email still picks up
        // the organisation's email. Blank values are dropped, so a phone and an email give "phone
        // or email".
        var phone = new[] { s.ContactPhone ?? org.ContactPhone, s.ContactEmail ?? org.ContactEmail }
            .Where(v => !string.IsNullOrWhiteSpace(v));
        string joined = string.Join(" or ", phone);
        // Returns null rather than an empty string when neither source has a phone or an email, so
        // the templates can leave the contact line out.
        return joined.Length == 0 ? null : joined;
    }

    /// <summary>Emails when a sender is configured and an address is given. A failed send
    /// never undoes the booking.</summary>
    private async Task TryEmailAsync(string to, string? toName, string subject, string html,
        CancellationToken ct)
    {
        // Without an email sender, or with a blank address, nothing is sent and no error is
        // raised.
        if (_email is null || string.IsNullOrWhiteSpace(to)) return;
        try
        {
            await _email.SendAsync(to, toName, subject, html, ct);
        }
        catch (Exception)
        {
            // Deliberately swallowed here: the booking must not fail because an email did.
        }
    }

    /// <summary>Confirmation to the client, plus an optional SMS and a staff notice.</summary>
    private async Task SendConfirmedAsync(AssessBooking b, AssessOrganization org, AssessBookingSettings s,
        bool notifyStaff, CancellationToken ct, bool smsToo = true)
    {
        // Any pay instructions go into the email only when the organiser takes payment manually,
        // the booking is confirmed and less than the amount due now has been paid.
        string url = BuildBookingUrl(b.Id);
        string when = Local(b.StartsAt, s.TimeZone);
        string services = Services(b);

        bool needsDeposit = ManualReady(s) && b.Status == AssessBookingStatus.Confirmed && b.DueNowMinor > b.PaidMinor;

        // When a discount applies, the total reads like "£90.00 (£10.00 off: Spring)". The paid
        // amount is passed as null when nothing has been paid.
        await TryEmailAsync(b.Email, b.Name, $"Your booking with {org.Name}",
            AssessEmails.BookingConfirmedHtml(
                org.Name, b.Name, when, services,
                b.DiscountMinor > 0
                    ? $"{Money(b.TotalMinor, org.Country)} ({Money(b.DiscountMinor, org.Country)} off: {b.DiscountLabel})"
                    : Money(b.TotalMinor, org.Country),
                b.PaidMinor > 0 ? Money(b.PaidMinor, org.Country) : null,
                b.Code, url, s.ConfirmationMessage, Contact(s, org),
                needsDeposit ? PayInstructions(s, b, org.Country) : null), ct);

        // Callers can pass smsToo as false to send only the emails. Even then the SMS also depends
        // on the organisation's ConfirmBySms setting.
        if (smsToo && s.ConfirmBySms)
        {
            // Kept short: it costs one credit per 160 characters.
            await _sms.TrySendAsync(org.Id, b.Phone,
                $"{Trim(org.Name, 40)}: booking confirmed for {ShortWhen(b.StartsAt, s.TimeZone)}. Ref {b.Code}. Details are in your email.",
                reason: "booking-confirmation", bookingId: b.Id, ct);
        }

        if (notifyStaff)
        {
            // The staff notice goes to the booking settings' contact email, else the
            // organisation's. It lists the client's email and phone, skipping blanks.
            await TryEmailAsync(s.ContactEmail ?? org.ContactEmail, org.ContactName, $"New booking: {b.Name}",
                AssessEmails.BookingStaffNoticeHtml(
                    org.Name, "New booking", b.Name,
                    string.Join(", ", (new[] { b.Email, b.Phone })
                        .Where(v => !string.IsNullOrWhiteSpace(v))), when, services, b.Code), ct);
        }
    }

    /// <summary>
    /// Sends three messages in turn: an email to the client, an SMS to the client and a staff
    /// notice. Unlike the confirmation, none of them is gated by a setting here.
    /// </summary>
    private async Task SendMovedAsync(AssessBooking b, AssessOrganization org, AssessBookingSettings s, CancellationToken ct)
    {
        string when = Local(b.StartsAt, s.TimeZone);

        await TryEmailAsync(b.Email, b.Name, $"Your booking with {org.Name} was moved",
            AssessEmails.BookingMovedHtml(org.Name, b.Name, when, Services(b), BuildBookingUrl(b.Id)), ct);

        await _sms.TrySendAsync(org.Id, b.Phone,
            $"{Trim(org.Name, 40)}: your booking {b.Code} now starts {ShortWhen(b.StartsAt, s.TimeZone)}.",
            reason: "booking-moved", bookingId: b.Id, ct);

        await TryEmailAsync(s.ContactEmail ?? org.ContactEmail, org.ContactName, $"Booking moved: {b.Name}",
            AssessEmails.BookingStaffNoticeHtml(org.Name, "Booking moved", b.Name, b.Email, when,
                Services(b), b.Code), ct);
    }

    /// <summary>Tells the client the booking was cancelled and, when something had been paid,
    /// whether it is refunded — said plainly so the client is not left guessing.</summary>
    private async Task SendCancelledAsync(AssessBooking b, AssessOrganization org, AssessBookingSettings s,
        bool refund, CancellationToken ct)
    {
        string when = Local(b.StartsAt, s.TimeZone);
        // There is no refund note when nothing was paid; otherwise the note states plainly whether
        // a refund is being made.
        string? note = b.PaidMinor > 0
            ? (refund ? "What you paid is being refunded. It can take a few days to reach you."
                : "What you paid is not refunded automatically. Contact the organiser if you have questions.")
            : null;

        await TryEmailAsync(b.Email, b.Name, $"Your booking with {org.Name} was cancelled",
            AssessEmails.BookingCancelledHtml(org.Name, b.Name, when, Services(b), note,
                Contact(s, org)), ct);

        await _sms.TrySendAsync(org.Id, b.Phone,
            $"{Trim(org.Name, 40)}: your booking {b.Code} for {ShortWhen(b.StartsAt, s.TimeZone)} was cancelled.",
            reason: "booking-cancelled", bookingId: b.Id, ct);

        // Staff are told only about cancellations the client made, not ones made by staff.
        if (b.Status == AssessBookingStatus.CancelledByClient)
        {
            await TryEmailAsync(s.ContactEmail ?? org.ContactEmail, org.ContactName,
                $"Booking cancelled: {b.Name}",
                AssessEmails.BookingStaffNoticeHtml(org.Name, "Booking cancelled by the client",
                    b.Name, b.Email, when, Services(b), b.Code), ct);
        }
    }

    /// <summary>Called once a card charge succeeded for a booking that was waiting on one
    /// (or whose deposit was short): confirm it now.</summary>
    public async Task SendPaidConfirmationAsync(Guid bookingId, CancellationToken cancellationToken = default)
    {
        // The booking is read without tracking, with its lines for the service list, since it is
        // only used to build messages.
        AssessBooking? b = await _db.AssessBookings.AsNoTracking().Include(x => x.Lines)
            .FirstOrDefaultAsync(x => x.Id == bookingId, cancellationToken);
        // Does nothing unless the booking is now Confirmed, so a charge on a booking that has
        // since changed state sends no confirmation.
        if (b is null || b.Status != AssessBookingStatus.Confirmed) return;
        AssessOrganization? org = await LoadOrgAsync(b.OrganizationId, cancellationToken);
        if (org is null) return;
        // Unlike the client-link flows, this sends the staff notice and, if configured, the SMS.
        await SendConfirmedAsync(b, org, await SettingsAsync(org.Id, track: true, cancellationToken),
            notifyStaff: true, cancellationToken);
    }

    /// <summary>Sends every reminder that has come due. Each booking is marked as reminded
    /// before its messages go out.</summary>
    public async Task<int> SendDueRemindersAsync(CancellationToken cancellationToken = default)
    {
        DateTimeOffset now = DateTimeOffset.UtcNow;
        // Look ahead once for the longest window an organisation could use, then decide
        // per organisation whether each booking is actually due.
        DateTimeOffset horizon = now.AddHours(72);
        // Only confirmed, future, unreminded bookings of organisations with reminders on are
        // loaded. They come in start order, capped at MaxBlocks, and are tracked so ReminderSentAt
        // can be saved. Bookings more than 72 hours out are fetched by a later run.
        List<AssessBooking> due = await _db.AssessBookings.Include(b => b.Lines)
            .Where(b => b.Status == AssessBookingStatus.Confirmed && b.ReminderSentAt == null
                        && b.StartsAt > now && b.StartsAt <= horizon
                        && _db.AssessBookingSettings.Any(s => s.OrganizationId == b.OrganizationId && s.RemindersEnabled))
            .OrderBy(b => b.StartsAt).Take(MaxBlocks).ToListAsync(cancellationToken);
        if (due.Count == 0) return 0;

        var orgIds = due.Select(b => b.OrganizationId).Distinct().ToList();
        Dictionary<Guid, AssessBookingSettings> settingsByOrg =
            await _db.AssessBookingSettings.AsNoTracking()
                .Where(s => orgIds.Contains(s.OrganizationId))
                .ToDictionaryAsync(s => s.OrganizationId, cancellationToken);
        Dictionary<Guid, AssessOrganization> orgs =
            await _db.AssessOrganizations.AsNoTracking().Where(o => orgIds.Contains(o.Id))
                .ToDictionaryAsync(o => o.Id, cancellationToken);

        var sent = 0;
        foreach (AssessBooking b in due)
        {
            // A booking whose settings or organisation failed to load in the batch lookups is
            // skipped and stays unmarked, so a later run sees it again.
            if (!settingsByOrg.TryGetValue(b.OrganizationId, out AssessBookingSettings? s)) continue;
            if (!orgs.TryGetValue(b.OrganizationId, out AssessOrganization? org)) continue;
            if (!s.RemindersEnabled) continue;
            // Not yet inside this organisation's window.
            if (b.StartsAt > now.AddHours(s.ReminderHoursBefore)) continue;

            // Mark it sent first.
            b.ReminderSentAt = now;
            // Saving per booking before sending means a crash or failed send leaves it marked: the
            // client may miss a reminder but never gets two.
            await _db.SaveChangesAsync(cancellationToken);

            // A booking made closer to its appointment than the window itself would have its
            // "reminder" arrive straight after the confirmation, which already said everything
            // the reminder would, so say nothing.
            if (b.CreatedAt >= b.StartsAt.AddHours(-s.ReminderHoursBefore)) continue;

            string when = Local(b.StartsAt, s.TimeZone);
            if (s.ReminderByEmail)
            {
                await TryEmailAsync(b.Email, b.Name, $"Reminder: your appointment with {org.Name}",
                    AssessEmails.BookingReminderHtml(org.Name, b.Name, when, Services(b),
                        BuildBookingUrl(b.Id), Contact(s, org)), cancellationToken);
            }

            if (s.ReminderBySms)
            {
                await _sms.TrySendAsync(org.Id, b.Phone,
                    $"Reminder from {Trim(org.Name, 40)}: your appointment is {ShortWhen(b.StartsAt, s.TimeZone)}. Ref {b.Code}.",
                    reason: "booking-reminder", bookingId: b.Id, cancellationToken);
            }

            // The count is of bookings that got this far, even when neither email nor SMS
            // reminders are switched on.
            sent++;
        }

        return sent;
    }

    /// <summary>Releases bookings whose payment window ran out, so the slot and any
    /// unredeemed code are not held forever by a checkout that was abandoned.</summary>
    public async Task<int> ExpireHoldsAsync(CancellationToken cancellationToken = default)
    {
        DateTimeOffset now = DateTimeOffset.UtcNow;
        // A hold expires only strictly after HoldExpiresAt, and each run handles at most MaxBlocks
        // bookings; the rest wait for the next run.
        List<AssessBooking> stale = await _db.AssessBookings
            .Where(b => b.Status == AssessBookingStatus.PendingPayment && b.HoldExpiresAt != null
                        && b.HoldExpiresAt < now).Take(MaxBlocks).ToListAsync(cancellationToken);
        foreach (AssessBooking b in stale)
        {
            b.Status = AssessBookingStatus.Expired;
            b.HoldExpiresAt = null;
            b.UpdatedAt = now;
            // Any discount code redemption is released along with the booking, before the single
            // save at the end commits all status changes.
            await AssessBookingDiscountService.ReleaseAsync(_db, b.Id, cancellationToken);
        }
        if (stale.Count > 0) await _db.SaveChangesAsync(cancellationToken);
        return stale.Count;
    }

    /// <summary>One nudge, to a client who booked online and has not paid their deposit.
    /// Only for a booking the client made themselves and only while something is still owed.</summary>
    public async Task<int> SendPaymentRemindersAsync(CancellationToken cancellationToken = default)
    {
        DateTimeOffset now = DateTimeOffset.UtcNow;
        // The query already excludes bookings younger than one hour and organisations without
        // complete manual pay details. Each organisation's own PaymentReminderHours is then
        // applied in the loop.
        List<AssessBooking> candidates = await _db.AssessBookings.Include(b => b.Lines)
            .Where(b => b.Status == AssessBookingStatus.Confirmed && b.PaymentReminderSentAt == null
                        && b.Source == AssessBookingSource.Online && b.StartsAt > now
                        && b.DueNowMinor > b.PaidMinor && b.CreatedAt <= now.AddHours(-1)
                        && _db.AssessBookingSettings.Any(s => s.OrganizationId == b.OrganizationId && s.PaymentReminderEnabled
                            && s.PaymentHandling == AssessBookingPaymentHandling.Organiser && !string.IsNullOrWhiteSpace(s.ManualPayProvider)
                            && !string.IsNullOrWhiteSpace(s.ManualPayNumber) && !string.IsNullOrWhiteSpace(s.ManualPayAccountName)))
            .OrderBy(b => b.CreatedAt).Take(MaxBlocks).ToListAsync(cancellationToken);
        if (candidates.Count == 0) return 0;

        var orgIds = candidates.Select(b => b.OrganizationId).Distinct().ToList();
        Dictionary<Guid, AssessBookingSettings> settingsByOrg =
            await _db.AssessBookingSettings.AsNoTracking().Where(s => orgIds.Contains(s.OrganizationId))
                .ToDictionaryAsync(s => s.OrganizationId, cancellationToken);
        Dictionary<Guid, AssessOrganization> orgs =
            await _db.AssessOrganizations.AsNoTracking().Where(o => orgIds.Contains(o.Id))
                .ToDictionaryAsync(o => o.Id, cancellationToken);

        var sent = 0;
        foreach (AssessBooking b in candidates)
        {
            if (!settingsByOrg.TryGetValue(b.OrganizationId, out AssessBookingSettings? s)) continue;
            if (!orgs.TryGetValue(b.OrganizationId, out AssessOrganization? org)) continue;
            // The settings checks are applied again to the copy loaded without tracking, so
            // ManualReady decides as well as the query.
            if (!s.PaymentReminderEnabled || !ManualReady(s)) continue;
            // The nudge goes only by email, so a booking with no address is skipped and stays
            // unmarked.
            if (string.IsNullOrWhiteSpace(b.Email)) continue;
            // With PaymentReminderHours 6, a booking created 4 hours ago is skipped now and picked
            // up by a run two or more hours later.
            if (b.CreatedAt > now.AddHours(-s.PaymentReminderHours)) continue;

            // Mark it sent first.
            b.PaymentReminderSentAt = now;
            await _db.SaveChangesAsync(cancellationToken);

            // The amount shown is what is still owed, clamped at zero.
            await TryEmailAsync(b.Email, b.Name, $"Reminder: please pay your deposit to {org.Name}",
                AssessEmails.BookingPaymentReminderHtml(org.Name, b.Name, Local(b.StartsAt, s.TimeZone),
                    Services(b), Money(Math.Max(0, b.DueNowMinor - b.PaidMinor), org.Country),
                    PayInstructions(s, b, org.Country), BuildBookingUrl(b.Id), Contact(s, org)),
                cancellationToken);
            sent++;
        }

        return sent;
    }

    /// <summary>Runs <paramref name="body"/> in a transaction and retries it, up to four
    /// attempts, if another write changed the same rows in between.</summary>
    private async Task<bool> RetryAsync(Func<CancellationToken, Task<bool>> body, CancellationToken cancellationToken)
    {
        // Only a concurrency conflict triggers a retry. Any other exception leaves the method
        // straight away.
        for (var attempt = 1; attempt <= 4; attempt++)
        {
            try
            {
                var ok = false;
                // The body's result is captured in ok, because the transaction wrapper takes a
                // delegate that returns no value.
                await _db.ExecuteInTransactionAsync(async ct =>
                {
                    ok = await body(ct);
                }, cancellationToken);
                return ok;
            }
            catch (DbUpdateConcurrencyException)
            {
                // After the fourth conflict the method gives up and reports false instead of
                // throwing.
                if (attempt == 4) return false;
            }
        }

        return false;
    }

    /// <summary>
    /// Projects each opening-hours row of the organisation into a day-of-week window with start and
    /// end in minutes.
    /// </summary>
    private async Task<List<BookingWindow>> WindowsAsync(Guid organizationId, CancellationToken ct) =>
        await _db.AssessBookingHours.AsNoTracking().Where(h => h.OrganizationId == organizationId)
            .Select(h => new BookingWindow(h.DayOfWeek, h.StartMinute, h.EndMinute)).ToListAsync(ct);
}
