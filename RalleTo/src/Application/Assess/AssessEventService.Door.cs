using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Assess;

public partial class AssessEventService
{
    /// <summary>A guest cancels their own ticket. From the link in the email, no account.</summary>
    public async Task<SitOutcome<TicketDto>> CancelTicketAsync(string token, CancellationToken cancellationToken = default)
    {
        var found = await FindByTokenAsync(token, false, cancellationToken);
        if (found is null)
            return SitOutcome<TicketDto>.Fail(404, "This ticket link is not valid.");

        var mails = new List<PendingMail>();
        string? failure = null;

        // Retried as a whole, not at the save: cancelling frees places, and the next waiting person is
        // given a new place, and that read has to be redone against the row that has already changed.
        await RetryAsync(async ct =>
        {
            // The body can run more than once. Mails and the failure from an earlier attempt are
            // cleared so nothing is sent twice and no stale error is left over.
            mails.Clear();
            failure = null;

            var reg = await _db.AssessEventRegistrations.Include(r => r.Event).FirstAsync(r => r.Id == found.Id, ct);
            // Already cancelled counts as done, so a second click on the same link succeeds
            // without changing anything.
            if (reg.Status == AssessRegistrationStatus.Cancelled)
                return true;

            // Once any place on the ticket has been admitted, it can no longer be cancelled by the
            // guest.
            if (reg.AdmittedCount > 0)
            {
                failure = "This ticket has already been used.";
                return false;
            }
            // Cancelling is allowed up to the event's end, not only until it starts.
            if (DateTimeOffset.UtcNow >= EndOf(reg.Event))
            {
                failure = "This event is over.";
                return false;
            }

            failure = await CancelCoreAsync(reg.EventId, reg.Id, mails, ct);
            return failure is null;
        }, cancellationToken);

        if (failure is not null)
            return SitOutcome<TicketDto>.Fail(409, failure);

        // Mails are sent only after the retried work has finished, so a repeated attempt never
        // sends the same mail twice.
        await SendAsync(mails, cancellationToken);

        // The ticket is read again so the answer shows the state after the cancellation and any
        // promotion.
        found = await FindByTokenAsync(token, false, cancellationToken);
        return SitOutcome<TicketDto>.Success(await ToTicketAsync(found!, cancellationToken));
    }

    // ---------------- the door ----------------

    /// <summary>
    /// What the door link shows BEFORE it asks for the code. The event's name and organisation, so the
    /// person standing at the door knows they have the right one, and whether it was cancelled.
    /// Nothing else: no count, no list.
    /// </summary>
    public async Task<SitOutcome<DoorGateDto>> DoorGateAsync(string doorToken, CancellationToken cancellationToken = default)
    {
        var link = await FindByDoorAsync(doorToken, cancellationToken);
        return link is null
            ? SitOutcome<DoorGateDto>.Fail(404, "This door link is not valid. Ask the organiser for the current one.")
            : SitOutcome<DoorGateDto>.Success(new DoorGateDto
            {
                Title = link.Title,
                OrganisationName = link.Organization.Name,
                Cancelled = link.Status == AssessEventStatus.Cancelled,
            });
    }

    /// <summary>
    /// Sends the code a door is opened with, to the people who organise the event. A link alone lets
    /// someone look up a guest and undo an admission, so this is the extra step. The code is random,
    /// is kept only as a hash, and expires.
    /// </summary>
    public async Task<SitOutcome<DoorCodeSentDto>> RequestDoorCodeAsync(string doorToken, CancellationToken cancellationToken = default)
    {
        var e = await _db.AssessEvents
            .Include(x => x.Organization)
            .FirstOrDefaultAsync(x => x.DoorToken == doorToken && x.DeletedAt == null, cancellationToken);
        // A draft event, or one whose organisation is not approved, is answered like an unknown
        // link, so nobody learns it exists.
        if (e is null || e.Status == AssessEventStatus.Draft || e.Organization.Status != AssessOrganizationStatus.Approved)
            return SitOutcome<DoorCodeSentDto>.Fail(404, "This door link is not valid. Ask the organiser for the current one.");

        var recipients = await DoorCodeRecipientsAsync(e, cancellationToken);
        if (recipients.Count == 0)
            return SitOutcome<DoorCodeSentDto>.Fail(409, "This event has no organiser email to send a code to. Open the check-in from the app instead.");

        var code = NewDoorCode();
        // Each request replaces the stored hash, so only the newest code works and any code sent
        // earlier stops working.
        e.DoorCodeHash = HashDoorCode(code);
        e.DoorCodeExpiresAt = DateTimeOffset.UtcNow + DoorCodeValidity;
        e.UpdatedAt = DateTimeOffset.UtcNow;
        // Saved before the mail goes out, so a code that reaches someone is always one that is
        // stored.
        await _db.SaveChangesAsync(cancellationToken);

        var minutes = (int)DoorCodeValidity.TotalMinutes;
        var mails = recipients
            .Select(r => new PendingMail(r.Email, r.Name,
                $"Door check-in code for {e.Title}",
                AssessEmails.EventDoorCodeHtml(e.Organization.Name, e.Title, code, minutes)))
            .ToList();
        await SendAsync(mails, cancellationToken);

        // Only the first recipient is shown, masked, even when several were mailed.
        return SitOutcome<DoorCodeSentDto>.Success(new DoorCodeSentDto { SentTo = MaskEmail(recipients[0].Email) });
    }

    /// <summary>
    /// Checks the code, and on success hands back a short-lived pass. From then on the door asks for
    /// that pass rather than for the door link alone, so reaching the door link by address or by
    /// guessing gets nothing.
    /// </summary>
    public async Task<SitOutcome<DoorPassDto>> VerifyDoorCodeAsync(string doorToken, string code, CancellationToken cancellationToken = default)
    {
        var e = await FindByDoorAsync(doorToken, cancellationToken);
        if (e is null)
            return SitOutcome<DoorPassDto>.Fail(404, "This door link is not valid. Ask the organiser for the current one.");

        // Only the digits are kept, so a sender that typed "12 34 56" and one that typed "123456" both
        // get through.
        var typed = new string((code ?? string.Empty).Where(char.IsDigit).ToArray());
        if (typed.Length == 0)
            return SitOutcome<DoorPassDto>.Fail(400, "Enter the code the organiser was sent.");

        // An expired code is refused before the hash is compared.
        if (e.DoorCodeHash is null || e.DoorCodeExpiresAt is null || e.DoorCodeExpiresAt <= DateTimeOffset.UtcNow)
            return SitOutcome<DoorPassDto>.Fail(400, "No code is waiting, or it has expired. Ask the organiser to send a new one.");

        var expected = System.Text.Encoding.UTF8.GetBytes(e.DoorCodeHash);
        var given = System.Text.Encoding.UTF8.GetBytes(HashDoorCode(typed));
        // Compared in fixed time, so how long the check takes says nothing about how much of the
        // code was right.
        if (!System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(expected, given))
            return SitOutcome<DoorPassDto>.Fail(400, "That code is wrong. Check it and try again.");

        var until = DateTimeOffset.UtcNow + DoorPassValidity;
        return SitOutcome<DoorPassDto>.Success(new DoorPassDto
        {
            Pass = AssessDoorPass.Make(e.DoorToken, until, DoorPassKey),
            ExpiresAt = until,
        });
    }

    /// <summary>True when a pass was made for this door. Cheap: no database.</summary>
    public bool DoorPassValid(string doorToken, string? pass)
        => !string.IsNullOrEmpty(doorToken) && AssessDoorPass.IsValid(pass, doorToken, DateTimeOffset.UtcNow, DoorPassKey);

    /// <summary>
    /// What a door shows once a ticket code has been scanned or typed.
    /// </summary>
    public async Task<SitOutcome<DoorGuestDto>> DoorScanAsync(string doorToken, string? code, CancellationToken cancellationToken = default)
    {
        var link = await FindByDoorAsync(doorToken, cancellationToken);
        if (link is null)
            return SitOutcome<DoorGuestDto>.Fail(404, "This door link is not valid. Ask the organiser for the current one.");

        var normal = AssessCodes.Normalise(code, AssessCodeStyle.Mixed);
        if (normal.Length == 0)
            return SitOutcome<DoorGuestDto>.Fail(400, "Scan a ticket or type its code.");

        var reg = await _db.AssessEventRegistrations.AsNoTracking().Include(r => r.TicketType)
            .FirstOrDefaultAsync(r => r.EventId == link.Id && r.TicketCode == normal, cancellationToken);
        if (reg is null)
            return SitOutcome<DoorGuestDto>.Fail(404, "This code is not a ticket for this event.");

        return SitOutcome<DoorGuestDto>.Success(await ToGuestAsync(reg, link, cancellationToken));
    }

    /// <summary>Looks guests up by name, email, phone or code. For a guest who has left their ticket at
    /// home, or whose code will not scan.</summary>
    public async Task<SitOutcome<IReadOnlyList<DoorGuestDto>>> DoorSearchAsync(string doorToken, string? query, CancellationToken cancellationToken = default)
    {
        var link = await FindByDoorAsync(doorToken, cancellationToken);
        if (link is null)
            return SitOutcome<IReadOnlyList<DoorGuestDto>>.Fail(404, "This door link is not valid. Ask the organiser for the current one.");

        var q = (query ?? string.Empty).Trim().ToLowerInvariant();
        // Fewer than two characters gives an empty list rather than an error, so a half-typed
        // query does not list every guest.
        if (q.Length < 2)
            return SitOutcome<IReadOnlyList<DoorGuestDto>>.Success(Array.Empty<DoorGuestDto>());

        // A phone is typed in whatever form the guest gave it, so match on the digits alone.
        var digits = new string(q.Where(char.IsDigit).ToArray());
        var upper = q.ToUpperInvariant();

        var rows = await _db.AssessEventRegistrations.AsNoTracking().Include(r => r.TicketType)
            .Where(r => r.EventId == link.Id
                  && (r.Name.ToLower().Contains(q)
                      || (r.Email != null && r.Email.ToLower().Contains(q))
                      || (digits.Length >= 4 && r.Phone != null && r.Phone.Contains(digits))
                      || r.TicketCode.Contains(upper)))
            .OrderBy(r => r.Name)
            .Take(10)
            .ToListAsync(cancellationToken);

        var list = new List<DoorGuestDto>();
        foreach (var r in rows)
            list.Add(await ToGuestAsync(r, link, cancellationToken));
        return SitOutcome<IReadOnlyList<DoorGuestDto>>.Success(list);
    }

    /// <summary>The same admission every other place uses. The door records who sent it.</summary>
    public async Task<SitOutcome<DoorGuestDto>> DoorAdmitAsync(string doorToken, Guid registrationId, AdmitRequest request, CancellationToken cancellationToken = default)
    {
        var link = await FindByDoorAsync(doorToken, cancellationToken);
        if (link is null)
            return SitOutcome<DoorGuestDto>.Fail(404, "This door link is not valid. Ask the organiser for the current one.");

        // When no name is given, the admission is recorded as made by "Door".
        var by = string.IsNullOrWhiteSpace(request.By) ? "Door" : request.By;
        var result = await AdmitCoreAsync(link.Id, registrationId, request.Count, by, null, "Door", cancellationToken);
        if (!result.Succeeded)
            return SitOutcome<DoorGuestDto>.Fail(409, result.Errors);

        return await GuestOutcomeAsync(link, registrationId, cancellationToken);
    }

    /// <summary>Takes back an admission. The door records who sent it.</summary>
    public async Task<SitOutcome<DoorGuestDto>> DoorUndoAsync(string doorToken, Guid registrationId, string? by, CancellationToken cancellationToken = default)
    {
        var link = await FindByDoorAsync(doorToken, cancellationToken);
        if (link is null)
            return SitOutcome<DoorGuestDto>.Fail(404, "This door link is not valid. Ask the organiser for the current one.");

        var byName = string.IsNullOrWhiteSpace(by) ? "Door" : by!;
        var result = await UndoCoreAsync(link.Id, registrationId, byName, null, "Door", cancellationToken);
        if (!result.Succeeded)
            return SitOutcome<DoorGuestDto>.Fail(409, result.Errors);

        return await GuestOutcomeAsync(link, registrationId, cancellationToken);
    }

    /// <summary>
    /// Adds a guest and admits them in one step. The place is taken AND admitted, so the places taken
    /// and the admitted count cannot drift apart.
    /// </summary>
    public async Task<SitOutcome<DoorGuestDto>> DoorWalkInAsync(string doorToken, DoorWalkInRequest request, CancellationToken cancellationToken = default)
    {
        var link = await FindByDoorAsync(doorToken, cancellationToken);
        if (link is null)
            return SitOutcome<DoorGuestDto>.Fail(404, "This door link is not valid. Ask the organiser for the current one.");

        var name = (request.Name ?? string.Empty).Trim();
        if (name.Length == 0 || name.Length > 200)
            return SitOutcome<DoorGuestDto>.Fail(400, "Enter the person's name.");
        var phone = NormalisePhone(request.Phone, out var badPhone);
        if (badPhone is not null)
            return SitOutcome<DoorGuestDto>.Fail(400, badPhone);
        // A walk-in can bring from 0 to 10 extra guests.
        if (request.Guests is < 0 or > MaxGuests)
            return SitOutcome<DoorGuestDto>.Fail(400, "Guests must be between 0 and 10.");

        var by = string.IsNullOrWhiteSpace(request.By) ? "Door" : request.By.Trim();
        var createdId = Guid.Empty;
        string? failure = null;

        // Retried like every other booking: two doors adding walk-ins at once would otherwise both
        // count the same places. The admission goes in with the place rather than after it.
        await RetryAsync(async ct =>
        {
            failure = null;

            var e = await _db.AssessEvents.Include(x => x.TicketTypes).FirstAsync(x => x.Id == link.Id, ct);
            // A walk-in always gets the first ticket type by sort order.
            var type = e.TicketTypes.OrderBy(t => t.SortOrder).FirstOrDefault();
            if (type is null)
            {
                failure = "This event has no ticket type.";
                return false;
            }

            var reg = await NewRegistrationAsync(e, type, name, null, phone, request.Guests, AssessRegistrationStatus.Going,
                                                 AssessRegistrationSource.WalkIn, null, new List<AssessEventRegistrationAnswer>(), ct);

            // Every place on the new registration is admitted at once, so the admitted count
            // equals the places taken.
            reg.AdmittedCount = reg.Places;
            reg.CheckedInAt = DateTimeOffset.UtcNow;
            // Bumped together with the new admission, so anyone watching the event sees a change.
            e.Revision++;

            _db.AssessEventCheckIns.Add(new AssessEventCheckIn
            {
                EventId = e.Id, RegistrationId = reg.Id,
                Kind = AssessCheckInKind.Admit, Count = reg.Places,
                ByName = Truncate(by, 200), Via = "Door",
            });

            await _db.SaveChangesAsync(ct);
            // Set only after the save succeeds, so createdId is never an id that was not stored.
            createdId = reg.Id;
            return true;
        }, cancellationToken);

        if (failure is not null)
            return SitOutcome<DoorGuestDto>.Fail(409, failure);

        return await GuestOutcomeAsync(link, createdId, cancellationToken);
    }

    // ---------------- shared core ----------------

    private async Task<string?> CancelCoreAsync(Guid eventId, Guid registrationId, List<PendingMail> mails, CancellationToken ct)
    {
        var e = await _db.AssessEvents.Include(x => x.TicketTypes).FirstOrDefaultAsync(x => x.Id == eventId, ct);
        var reg = await _db.AssessEventRegistrations.FirstOrDefaultAsync(r => r.Id == registrationId && r.EventId == eventId, ct);
        if (e is null || reg is null)
            return "Registration not found.";

        // Cancelling twice does nothing and is not an error, so a retried or repeated request
        // comes back as a success.
        if (reg.Status == AssessRegistrationStatus.Cancelled)
            return null;

        reg.Status = AssessRegistrationStatus.Cancelled;
        reg.CancelledAt = DateTimeOffset.UtcNow;
        reg.UpdatedAt = DateTimeOffset.UtcNow;

        // A guest leaving changes who is on the main list for every guest still waiting.
        e.Revision++;
        // The cancellation is saved before the waiting list is read, so the place counts that
        // follow no longer include this ticket.
        await _db.SaveChangesAsync(ct);

        await PromoteWaitlistAsync(e, mails, ct);
        await _db.SaveChangesAsync(ct);
        return null;
    }

    /// <summary>
    /// Gives newly freed places to the people waiting for them, oldest request first.
    /// </summary>
    private async Task PromoteWaitlistAsync(AssessEvent e, List<PendingMail> mails, CancellationToken ct)
    {
        // Only a published event hands out freed places. A draft or cancelled event keeps its
        // waiting list as it is.
        if (e.Status != AssessEventStatus.Published)
            return;

        var waiting = await _db.AssessEventRegistrations
            .Where(r => r.EventId == e.Id && r.Status == AssessRegistrationStatus.Waitlisted)
            .OrderBy(r => r.WaitlistedAt ?? r.CreatedAt)
            .ToListAsync(ct);
        if (waiting.Count == 0)
            return;

        var taken = await PlacesTakenAsync(e.Id, ct);
        var perType = await PlacesByTypeAsync(e.Id, ct);

        // Uses the types already loaded with the event when there are any, and reads them
        // otherwise, so this works whether or not the caller included them.
        var types = e.TicketTypes.Count > 0
            ? e.TicketTypes.ToList()
            : await _db.AssessEventTicketTypes.Where(t => t.EventId == e.Id).ToListAsync(ct);

        foreach (var reg in waiting)
        {
            var places = reg.Places;

            // Event-wide capacity: a party that does not fit is skipped, and a smaller one behind it
            // may still get a place.
            if (e.Capacity is { } capacity && taken + places > capacity)
                continue;

            var type = types.FirstOrDefault(t => t.Id == reg.TicketTypeId);
            // A ticket type with no Quantity has no limit of its own, and only the event-wide
            // capacity applies. A waiting guest whose type is not found is judged on event
            // capacity alone.
            if (type?.Quantity is { } cap && perType.GetValueOrDefault(type.Id) + places > cap)
                continue;

            reg.Status = AssessRegistrationStatus.Going;
            reg.PromotedAt = DateTimeOffset.UtcNow;
            reg.UpdatedAt = DateTimeOffset.UtcNow;

            // Both running totals move here, so the next waiting guest is measured against the
            // places just handed out and not against the counts read before the loop.
            taken += places;
            perType[reg.TicketTypeId] = perType.GetValueOrDefault(reg.TicketTypeId) + places;

            // A guest's ticket changes, so the event's revision moves on.
            e.Revision++;

            // A guest with no email is still promoted; they get no message.
            if (reg.Email is not null)
                mails.Add(await PromotedMailAsync(e, reg, ct));
        }
    }
}
