using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Assess;

// One service for the whole Assess event lifecycle.
public partial class AssessEventService : IAssessEventService
{
    /// <summary>
    /// A slim projection of a registration, holding just the counts and status needed to reason
    /// about places without loading the full entity.
    /// </summary>
    private sealed record RegLite(Guid EventId, Guid TicketTypeId, AssessRegistrationStatus Status, int Guests, int AdmittedCount);

    // How long after the event starts the door stays operable: a late arrival
    // is still seen, not a removed guest.
    public static readonly TimeSpan DoorGrace = TimeSpan.FromHours(12);

    // A 15-minute screen code, and a 12-hour wallet pass. The code is the
    // at-the-gate path (seat-style); the pass is the brought-on-phone convenience.
    public static readonly TimeSpan DoorCodeValidity = TimeSpan.FromMinutes(15);
    public static readonly TimeSpan DoorPassValidity = TimeSpan.FromHours(12);

    // A text event claims no real span, so it is modelled as the standard three
    // hours from its start. One constant, used when saving and when reading, so
    // the two can never disagree about when an event like this one ends.
    private static readonly TimeSpan DefaultLength = TimeSpan.FromHours(3);

    // Pragmatic, not RFC 5322: one @, no whitespace, a dotted domain.
    //
    // Compiled because this runs on every guest row and registration save
    // against a fixed, trusted pattern.
    private static readonly Regex EmailPattern = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    private async Task<AssessRegistrationRowDto> RowAsync(Guid registrationId, CancellationToken ct)
    {
        // FirstAsync throws when the registration does not exist, and callers are expected to pass
        // an id they already hold.
        var r = await _db.AssessEventRegistrations.AsNoTracking()
            .Include(x => x.TicketType)
            .Include(x => x.Answers)
            .FirstAsync(r => r.Id == registrationId, ct);
        // The single-row path reuses the batch converter, so one guest's row is built exactly as
        // it is in the full list.
        return (await ToRowsAsync([r], ct))[0];
    }

    private async Task<TicketDto> ToTicketAsync(AssessEventRegistration reg, CancellationToken ct)
    {
        var e = reg.Event;
        var org = e.Organization;
        var cancelled = reg.Status == AssessRegistrationStatus.Cancelled;

        // A waitlisted guest's place in line, derived rather than stored, so it
        // can never drift out of step with the queue.
        int? position = null;
        if (reg.Status == AssessRegistrationStatus.Waitlisted)
        {
            var joined = reg.WaitlistedAt ?? reg.CreatedAt;
            // Guests ahead are those on this event's waitlist who joined strictly earlier, with
            // CreatedAt standing in when WaitlistedAt is unset. The first in line sees 0 ahead and
            // so position 1. Two guests with the same join instant both count neither, so they
            // share a position.
            var ahead = await _db.AssessEventRegistrations.CountAsync(r =>
                r.EventId == e.Id &&
                r.Status == AssessRegistrationStatus.Waitlisted &&
                (r.WaitlistedAt ?? r.CreatedAt) < joined, ct);
            position = ahead + 1;
        }

        var ent = await AssessEntitlements.ForAsync(_db, org.Id, ct);
        // The brand colour shows only when the organisation has one and its entitlements allow a
        // custom colour. Otherwise it is null, which leaves the ticket on its default look.
        var colour = !string.IsNullOrEmpty(org.BrandColor) && ent.CustomColour
            ? org.BrandColor
            : null;
        var eventCancelled = e.Status == AssessEventStatus.Cancelled;

        return new TicketDto
        {
            EventTitle = e.Title,
            OrganisationName = org.Name,
            LogoUrl = org.LogoUrl,
            BannerUrl = ent.Banner ? org.BannerUrl : null,
            BrandColor = colour,

            StartsAt = e.StartsAt,
            EndsAt = e.EndsAt,
            IsOnline = e.IsOnline,
            VenueName = e.VenueName,
            VenueAddress = e.VenueAddress,
            OnlineUrl = reg.Status == AssessRegistrationStatus.Going && !eventCancelled ? e.OnlineUrl : null,
            ConfirmationMessage = e.ConfirmationMessage,
            ContactEmail = e.ContactEmail,
            ContactPhone = e.ContactPhone,

            Name = reg.Name,
            TicketType = reg.TicketType.Name,
            Places = reg.Places,
            Status = eventCancelled ? "Cancelled" : reg.Status.ToString(),
            Code = cancelled || eventCancelled ? string.Empty : reg.TicketCode,
            AdmittedCount = reg.AdmittedCount,

            EventCancelled = eventCancelled,

            // Unadmitted, and the ceremony still open. A started event is the
            // door's to run, not a cancellation the guest can make for itself.
            CanCancel = !cancelled && !eventCancelled && reg.AdmittedCount == 0 && DateTimeOffset.UtcNow < EndOf(e),
            WaitlistPosition = position
        };
    }

    private async Task<DoorGuestDto> ToGuestAsync(AssessEventRegistration reg, AssessEvent e, CancellationToken ct)
    {
        string verdict;
        // The order of these checks decides the verdict. An event-level cancellation outranks
        // everything about the guest, and a full admission outranks a closed door, so a guest who
        // is already in reads AlreadyIn rather than EventCancelled once the door shuts.
        if (e.Status == AssessEventStatus.Cancelled) verdict = "EventCancelled";
        else if (reg.Status == AssessRegistrationStatus.Cancelled) verdict = "Cancelled";
        else if (reg.Status == AssessRegistrationStatus.Waitlisted) verdict = "Waitlisted";
        else if (reg.AdmittedCount >= reg.Places) verdict = "AlreadyIn";
        else if (CheckInProblem(e) is not null) verdict = "EventCancelled";
        else verdict = "Ready";

        string? admittedBy = null;
        // Only a guest with at least one admission can have an admitting name, which saves the
        // lookup for everyone else. The most recent Admit row wins, and with no such row the name
        // stays null.
        if (reg.AdmittedCount > 0)
            admittedBy = await _db.AssessEventCheckIns.AsNoTracking()
                .Where(c => c.RegistrationId == reg.Id && c.Kind == AssessCheckInKind.Admit)
                .OrderByDescending(c => c.CreatedAt)
                .Select(c => c.ByName)
                .FirstOrDefaultAsync(ct);

        return new DoorGuestDto
        {
            Id = reg.Id,
            Name = reg.Name,
            Phone = reg.Phone,
            TicketType = reg.TicketType?.Name ?? string.Empty,
            Places = reg.Places,
            AdmittedCount = reg.AdmittedCount,
            Status = reg.Status.ToString(),
            Code = reg.TicketCode,
            CheckedInAt = reg.CheckedInAt,
            Verdict = verdict,
            AdmittedBy = admittedBy
        };
    }

    // Re-reads the guest and the event from the database, since the entity
    // passed in is still pre-mutation.
    private async Task<SitOutcome<DoorGuestDto>> GuestOutcomeAsync(AssessEvent e, Guid registrationId, CancellationToken ct)
    {
        var reg = await _db.AssessEventRegistrations.AsNoTracking()
            .Include(r => r.TicketType)
            .FirstAsync(r => r.Id == registrationId, ct);
        // The event is loaded again untracked, so the verdict reflects the committed status rather
        // than the instance the caller mutated.
        var fresh = await _db.AssessEvents.AsNoTracking().FirstAsync(x => x.Id == e.Id, ct);
        return SitOutcome<DoorGuestDto>.Success(await ToGuestAsync(reg, fresh, ct));
    }

    // GMT on the TICKET.
    // The organiser sets the time in their zone; Ghana has no DST and GMT is
    // what the audience reads. Rendered in the invariant culture, explicitly,
    // so it must never drift with the reader's.
    private static string When(AssessEvent e) =>
        e.StartsAt.UtcDateTime.ToString("dddd d MMMM yyyy, h:mm tt", System.Globalization.CultureInfo.InvariantCulture) + " GMT";

    // Where the event is. A placeholder venue is worse than none, so it is
    // never invented: empty text shows nothing.
    private static string Where(AssessEvent e) =>
        e.IsOnline
            ? "Online"
            : string.Join(", ", new[] { e.VenueName, e.VenueAddress }.Where(s => !string.IsNullOrWhiteSpace(s)));

    private async Task<string> OrganisationNameAsync(Guid organizationId, CancellationToken ct) =>
        await _db.AssessOrganizations.AsNoTracking()
            .Where(o => o.Id == organizationId)
            .Select(o => o.Name)
            .FirstAsync(ct);

    // Long-lived and permanent, exactly like a ticket number: the guest can
    // come back to this link at any time, including after cancelling.
    public string BuildTicketUrl(Guid registrationId) =>
        $"{_baseUrl}/events/t/{AssessTicketToken.Make(registrationId, TicketKey)}";

    // Mails a paid guest their ticket, once the charge clears. Free events are
    // covered by the confirmation the public registration page sends, which is
    // on screen at the same moment and so needs no second message.
    //
    // Guarded on Confirmed rather than assumed: the queued job can arrive after
    // the guest cancelled, and a ticket for a cancelled registration is for a
    // seat that no longer exists.
    public async Task SendPaidTicketEmailAsync(Guid registrationId, CancellationToken cancellationToken = default)
    {
        var reg = await _db.AssessEventRegistrations.AsNoTracking()
            .Include(r => r.Event)
            .FirstOrDefaultAsync(r => r.Id == registrationId, cancellationToken);
        // A missing registration or one no longer going is skipped silently, so a late or
        // repeated job sends nothing.
        if (reg is null || reg.Status != AssessRegistrationStatus.Going) return;
        // A guest without an email address has no one to mail, which also keeps the null-forgiving
        // use in TicketMailAsync valid.
        if (string.IsNullOrWhiteSpace(reg.Email)) return;

        var mail = await TicketMailAsync(reg.Event, reg, cancellationToken);
        await SendAsync([mail], cancellationToken);
    }

    private async Task<PendingMail> TicketMailAsync(AssessEvent e, AssessEventRegistration reg, CancellationToken ct)
    {
        var orgName = await OrganisationNameAsync(e.OrganizationId, ct);
        var where = Where(e);
        var when = When(e);

        // The ticket PDF is attached so the guest holds the ticket offline as well as through the
        // link.
        return new PendingMail(
            reg.Email!, reg.Name,
            $"Your ticket for {e.Title}",
            AssessEmails.EventTicketHtml(orgName, e.Title, reg.Name, when, where, TicketLink(reg), reg.Places, e.ConfirmationMessage),
            await TicketPdfAsync(e, reg, orgName, ct));
    }

    private async Task<PendingMail> WaitlistMailAsync(AssessEvent e, AssessEventRegistration reg, CancellationToken ct)
    {
        var orgName = await OrganisationNameAsync(e.OrganizationId, ct);

        // A waitlisted guest gets no PDF and no time or place, since they hold no seat yet, only
        // the link to follow their place in line.
        return new PendingMail(
            reg.Email!, reg.Name,
            $"You are on the waitlist for {e.Title}",
            AssessEmails.EventWaitlistedHtml(orgName, e.Title, reg.Name, TicketLink(reg)));
    }

    private async Task<PendingMail> PromotedMailAsync(AssessEvent e, AssessEventRegistration reg, CancellationToken ct)
    {
        var orgName = await OrganisationNameAsync(e.OrganizationId, ct);
        var where = Where(e);
        var when = When(e);

        // A promoted guest now holds a seat, so this mail carries the same when, where and PDF as
        // a ticket.
        return new PendingMail(
            reg.Email!, reg.Name,
            $"A place opened up at {e.Title}",
            AssessEmails.EventPromotedHtml(orgName, e.Title, reg.Name, when, where, TicketLink(reg)),
            await TicketPdfAsync(e, reg, orgName, ct));
    }

    private async Task SendAsync(IReadOnlyList<PendingMail> mails, CancellationToken ct)
    {
        // With no email sender configured, sending is a no-op and the booking still stands.
        if (_email is null) return;
        foreach (var m in mails)
        {
            // Each mail is tried on its own, so one failed recipient does not stop the rest of the
            // batch.
            try { await _email.SendAsync(m.To, m.ToName, m.Subject, m.Html, ct, m.Attachments); }
            catch (Exception)
            {
                // The work is already committed and the page already reported
                // success, so a failed mail must not undo it.
            }
        }
    }

    /// <summary>
    /// Attachments default to null, which marks a mail without a PDF, such as the waitlist notice.
    /// </summary>
    private sealed record PendingMail(
        string To, string? ToName, string Subject, string Html,
        IReadOnlyList<EmailAttachment>? Attachments = null);
}
