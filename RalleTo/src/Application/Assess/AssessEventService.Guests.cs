/*
 * Handles guests and the door for assessed events: spreadsheet guest import with a dry-run
 * preview, cancelling, waitlist promotion, admitting and undoing admission, resending tickets,
 * rotating the door link and issuing short-lived door passes. It also serves the public event
 * page, self-registration and ticket lookup by token. Staff methods first confirm the event
 * belongs to the organisation through OwnsAsync or LoadAsync, while public methods find it by
 * organisation and slug through FindPublicAsync. Changes that can collide run inside RetryAsync
 * with a closure that resets its pending mail list and failure on each try. Mail is sent only
 * after that loop returns with no failure.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public partial class AssessEventService : IAssessEventService
{
    /// <summary>
    /// Each row gets exactly one outcome: Error, Skipped, Ready, Added or Waitlisted. With commit
    /// false nothing is written and valid rows are marked Ready. With commit true each valid row
    /// goes to AddRegistrationAsync on its own, and a failure there is recorded against that row
    /// while the loop moves on to the next.
    /// </summary>
    public async Task<Result<AssessGuestImportDto>> ImportGuestsAsync(Guid organizationId, Guid id, Stream xlsx, bool commit, bool sendTickets, CancellationToken cancellationToken = default)
    {
        // Loaded untracked because the event is only read here; registrations are written through
        // AddRegistrationAsync.
        var e = await LoadAsync(organizationId, id, track: false, cancellationToken);
        if (e is null)
        {
            return Result<AssessGuestImportDto>.Failure("Event not found.");
        }
        if (e.Status != AssessEventStatus.Published)
        {
            return Result<AssessGuestImportDto>.Failure("Only a published event takes guests.");
        }

        // If the sheet cannot be read, only its first error is shown, or a generic message when
        // the reader gave none.
        var read = AssessEventGuestImport.Read(xlsx);
        if (!read.Succeeded)
        {
            return Result<AssessGuestImportDto>.Failure(read.Errors.FirstOrDefault() ?? "Unable to read that file.");
        }

        // Ticket types are sorted by SortOrder, so the names listed in error messages follow the
        // event's display order.
        var types = e.TicketTypes.OrderBy(t => t.SortOrder).ToList();
        var typeNames = string.Join(", ", types.Select(t => t.Name));
        // The limit is the smaller of the event's own limit and the class-wide MaxGuests. For
        // example, an event allowing 10 with MaxGuests at 5 gives 5.
        var maxGuests = Math.Min(e.MaxGuestsPerRegistration, MaxGuests);

        // Already on the list — by email. The index is the arbiter at commit; this is only so the
        // preview can tell a person it won't count them twice.
        var registered = await _db.AssessEventRegistrations.AsNoTracking()
            .Where(r => r.EventId == id && r.Email != null
                && r.Status != AssessRegistrationStatus.Cancelled && r.Status != AssessRegistrationStatus.PendingPayment)
            .Select(r => r.Email!)
            .ToListAsync(cancellationToken);
        // Lowercased so that, together with the lowercasing of each row's email below, the match
        // ignores case. Cancelled and pending-payment registrations were filtered out, so their
        // emails can be imported again.
        var already = registered.Select(m => m.ToLowerInvariant()).ToHashSet();

        var seen = new Dictionary<string, int>();       // email → first row, to catch duplicates inside the file
        var results = new List<AssessGuestImportRowDto>();

        foreach (var entry in read.Data!)
        {
            var input = entry;

            // Captures the current row so every outcome carries that row's number, name and email
            // without repeating them.
            AssessGuestImportRowDto Row(string outcome, string? message, string ticketType) => new AssessGuestImportRowDto
            {
                Row = input.Row,
                Name = input.Name,
                Email = input.Email,
                TicketType = ticketType,
                Outcome = outcome,
                Message = message,
            };

            AssessEventTicketType? type;
            // A blank ticket type is allowed only when the event has exactly one type. With two
            // types, a blank cell gives an error that lists both names.
            if (input.TicketType.Length == 0)
            {
                type = types.Count == 1 ? types[0] : null;
                if (type is null)
                {
                    results.Add(Row("Error", $"Choose a ticket type: {typeNames}.", string.Empty));
                    continue;
                }
            }
            else
            {
                // The name match ignores case. If two types share a name, the first in sort order
                // is used.
                type = types.FirstOrDefault(t => string.Equals(t.Name, input.TicketType, StringComparison.OrdinalIgnoreCase));
                if (type is null)
                {
                    results.Add(Row("Error", $"\"{input.TicketType}\" is not a ticket type of this event. Use one of: {typeNames}.", input.TicketType));
                    continue;
                }
            }

            // An empty name and a name over 200 characters get the same message.
            if (input.Name.Length == 0 || input.Name.Length > 200)
            {
                results.Add(Row("Error", "Enter the person's name.", type.Name));
                continue;
            }
            // Email is optional for imported guests. A blank cell passes, and anything else must
            // be 256 characters or fewer and match EmailPattern.
            if (input.Email.Length > 0 && (input.Email.Length > 256 || !EmailPattern.IsMatch(input.Email)))
            {
                results.Add(Row("Error", "That email address is not valid.", type.Name));
                continue;
            }
            // Any message NormalisePhone reports is shown on the row unchanged.
            var phone = NormalisePhone(input.Phone, out var phoneError);
            if (phoneError is not null)
            {
                results.Add(Row("Error", phoneError, type.Name));
                continue;
            }
            var guests = 0;
            // A blank cell means 0. Otherwise the value must parse as an invariant-culture integer
            // from 0 to maxGuests. With maxGuests 3, "4", "-1" and "2.5" are all rejected.
            if (input.Guests.Length > 0 && (!int.TryParse(input.Guests, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out guests) || guests < 0 || guests > maxGuests))
            {
                results.Add(Row("Error", $"Extra guests must be a whole number from 0 to {maxGuests}.", type.Name));
                continue;
            }

            // Duplicate checks apply only to rows with an email, so rows without one are never
            // treated as duplicates. Only rows that passed every earlier check enter seen, so an
            // invalid row does not block a later row with the same address.
            if (input.Email.Length > 0)
            {
                var key = input.Email.ToLowerInvariant();
                // A match with an existing registration is Skipped rather than Error, because that
                // person is already on the list.
                if (already.Contains(key))
                {
                    results.Add(Row("Skipped", "Already registered with this email.", type.Name));
                    continue;
                }
                // If rows 3 and 7 share an email and row 3 was valid, row 7 reports "Same email as
                // row 3."
                if (seen.TryGetValue(key, out var first))
                {
                    results.Add(Row("Error", $"Same email as row {first}.", type.Name));
                    continue;
                }
                seen[key] = input.Row;
            }

            // Preview ends here for a valid row, after duplicate tracking, so the preview reports
            // the same within-file duplicates a commit would.
            if (!commit)
            {
                results.Add(Row("Ready", null, type.Name));
                continue;
            }

            // Blank email and note cells become null rather than empty strings.
            var added = await AddRegistrationAsync(organizationId, id, new AddAssessRegistrationRequest
            {
                Name = input.Name,
                Email = input.Email.Length == 0 ? null : input.Email,
                Phone = phone,
                TicketTypeId = type.Id,
                Guests = guests,
                Note = input.Note.Length == 0 ? null : input.Note,
                SendTicket = sendTickets,
            }, cancellationToken);

            // A row can pass the preview checks and still fail here, for example on a conflict
            // found at save time; its message goes on that row.
            if (!added.Succeeded)
            {
                results.Add(Row("Error", added.Errors.FirstOrDefault() ?? "Unable to add this guest.", type.Name));
                continue;
            }
            // The status comes back as an enum name, so it is compared to the string name of
            // Waitlisted.
            var waitlisted = added.Data!.Status == nameof(AssessRegistrationStatus.Waitlisted);
            results.Add(Row(waitlisted ? "Waitlisted" : "Added", waitlisted ? "The event is full, so this guest is on the waitlist." : null, type.Name));
        }

        // The counts are derived from the Outcome strings. Ready can only be non-zero in a
        // preview, and Added and Waitlisted only after a commit.
        return Result<AssessGuestImportDto>.Success(new AssessGuestImportDto
        {
            Committed = commit,
            Ready = results.Count(r => r.Outcome == "Ready"),
            Added = results.Count(r => r.Outcome == "Added"),
            Waitlisted = results.Count(r => r.Outcome == "Waitlisted"),
            Skipped = results.Count(r => r.Outcome == "Skipped"),
            Errors = results.Count(r => r.Outcome == "Error"),
            Rows = results,
        });
    }

    /// <summary>
    /// Cancellation itself runs in CancelCoreAsync, which fills the mail list and returns an error
    /// message or null.
    /// </summary>
    public async Task<Result> CancelRegistrationAsync(Guid organizationId, Guid id, Guid registrationId, CancellationToken cancellationToken = default)
    {
        if (!await OwnsAsync(organizationId, id, cancellationToken))
        {
            return Result.Failure("Event not found.");
        }

        var mails = new List<PendingMail>();
        string? failure = null;

        await RetryAsync(async ct =>
        {
            // Cleared on every attempt, so mail queued by an attempt that was retried is not sent
            // as well.
            mails.Clear();
            failure = await CancelCoreAsync(id, registrationId, mails, ct);
            return failure is null;
        }, cancellationToken);

        if (failure is not null)
        {
            return Result.Failure(failure);
        }
        await SendAsync(mails, cancellationToken);                      // after the save committed
        return Result.Success();
    }

    // ---- Waitlist ------------------------------------------------

    // Gives a waitlisted person a place. Bumps Revision in the same save as the status change.
    public async Task<Result<AssessRegistrationRowDto>> PromoteAsync(Guid organizationId, Guid id, Guid registrationId, CancellationToken cancellationToken = default)
    {
        // The outcome lives in the closure's failure and mails variables; they are reset on every
        // attempt.
        if (!await OwnsAsync(organizationId, id, cancellationToken))
        {
            return Result<AssessRegistrationRowDto>.Failure("Event not found.");
        }

        var mails = new List<PendingMail>();
        string? failure = null;

        await RetryAsync(async ct =>
        {
            mails.Clear();
            // Reset so that a failure from an earlier attempt does not outlive a later one that
            // succeeds.
            failure = null;
            // Both rows are read tracked on each attempt, so every try works on fresh state and
            // its changes are saved below.
            var e = await _db.AssessEvents.Include(x => x.TicketTypes).FirstOrDefaultAsync(x => x.Id == id, ct);
            var r = await _db.AssessEventRegistrations.FirstOrDefaultAsync(r => r.Id == registrationId && r.EventId == id, ct);
            if (e is null || r is null)
            {
                failure = "Registration not found.";
                return false;
            }
            // Only Waitlisted registrations qualify, so promoting the same person twice fails the
            // second time.
            if (r.Status != AssessRegistrationStatus.Waitlisted)
            {
                failure = "Only someone on the waitlist can be given a place.";
                return false;
            }
            if (e.Status != AssessEventStatus.Published)
            {
                failure = "This event is not taking registrations.";
                return false;
            }

            r.Status = AssessRegistrationStatus.Going;
            r.PromotedAt = DateTimeOffset.UtcNow;
            r.UpdatedAt = r.PromotedAt;
            e.Revision++;
            if (r.Email is not null)
            {
                // The mail is built inside the attempt but sent only after the retry loop ends
                // without failure.
                mails.Add(await PromotedMailAsync(e, r, ct));
            }

            await _db.SaveChangesAsync(ct);
            return true;
        }, cancellationToken);

        if (failure is not null)
        {
            return Result<AssessRegistrationRowDto>.Failure(failure);
        }
        await SendAsync(mails, cancellationToken);
        // The row is read again after sending, so the caller sees the promoted status.
        return Result<AssessRegistrationRowDto>.Success(await RowAsync(registrationId, cancellationToken));
    }

    public async Task<Result<AssessRegistrationRowDto>> AdmitAsync(Guid organizationId, Guid id, Guid registrationId, AdmitRequest request, Guid userId, string userName, CancellationToken cancellationToken = default)
    {
        if (!await OwnsAsync(organizationId, id, cancellationToken))
        {
            return Result<AssessRegistrationRowDto>.Failure("Event not found.");
        }

        // The admitted-by name comes from the request when it is not blank, otherwise from the
        // signed-in user's name. The action is labelled "Staff".
        var result = await AdmitCoreAsync(id, registrationId, request.Count, string.IsNullOrWhiteSpace(request.By) ? userName : request.By, userId, "Staff", cancellationToken);
        if (!result.Succeeded)
        {
            return Result<AssessRegistrationRowDto>.Failure(result.Errors);
        }
        return Result<AssessRegistrationRowDto>.Success(await RowAsync(registrationId, cancellationToken));
    }

    public async Task<Result<AssessRegistrationRowDto>> UndoAdmitAsync(Guid organizationId, Guid id, Guid registrationId, Guid userId, string userName, CancellationToken cancellationToken = default)
    {
        if (!await OwnsAsync(organizationId, id, cancellationToken))
        {
            return Result<AssessRegistrationRowDto>.Failure("Event not found.");
        }

        // Undo always records the signed-in user's name; it takes no override.
        var result = await UndoCoreAsync(id, registrationId, userName, userId, "Staff", cancellationToken);
        if (!result.Succeeded)
        {
            return Result<AssessRegistrationRowDto>.Failure(result.Errors);
        }
        return Result<AssessRegistrationRowDto>.Success(await RowAsync(registrationId, cancellationToken));
    }

    public async Task<Result> ResendTicketAsync(Guid organizationId, Guid id, Guid registrationId, CancellationToken cancellationToken = default)
    {
        if (!await OwnsAsync(organizationId, id, cancellationToken))
        {
            return Result.Failure("Event not found.");
        }

        // Registrations with no email, cancelled ones and those still awaiting payment are turned
        // away before any mail is built.
        var reg = await _db.AssessEventRegistrations.Include(r => r.TicketType)
            .FirstOrDefaultAsync(r => r.Id == registrationId && r.EventId == id, cancellationToken);
        if (reg is null)
        {
            return Result.Failure("Registration not found.");
        }
        if (string.IsNullOrWhiteSpace(reg.Email))
        {
            return Result.Failure("This person gave no email address.");
        }
        if (reg.Status == AssessRegistrationStatus.Cancelled)
        {
            return Result.Failure("This registration was cancelled.");
        }
        if (reg.Status == AssessRegistrationStatus.PendingPayment)
        {
            return Result.Failure("This registration is still waiting for payment.");
        }

        // Read-only event load, needed only to build the mail.
        var ev = await _db.AssessEvents.AsNoTracking().FirstAsync(x => x.Id == id, cancellationToken);
        // A waitlisted person is sent the waitlist mail again instead of a ticket.
        var mail = reg.Status == AssessRegistrationStatus.Waitlisted
            ? await WaitlistMailAsync(ev, reg, cancellationToken)
            : await TicketMailAsync(ev, reg, cancellationToken);
        await SendAsync([mail], cancellationToken);
        return Result.Success();
    }

    // ---- Door code -------------------------------------------

    public async Task<Result<string>> RotateDoorAsync(Guid organizationId, Guid id, CancellationToken cancellationToken = default)
    {
        // Tracked so the new DoorToken is written by the SaveChangesAsync below.
        var e = await LoadAsync(organizationId, id, track: true, cancellationToken);
        if (e is null)
        {
            return Result<string>.Failure("Event not found.");
        }

        e.DoorToken = NewToken();                      // every earlier door link stops working
        e.UpdatedAt = DateTimeOffset.UtcNow;
        // The token is saved before the audit entry is recorded, and the link returned is built
        // from the new token.
        await _db.SaveChangesAsync(cancellationToken);
        await AssessAudit.RecordAndSaveAsync(_db, "event.door-rotated", $"Made a new door link for {e.Title}.", organizationId: organizationId, entityType: "event", entityId: e.Id, cancellationToken: cancellationToken);

        return Result<string>.Success(DoorLink(e.DoorToken));
    }

    public async Task<Result<DoorPassDto>> StaffDoorPassAsync(Guid organizationId, Guid id, CancellationToken cancellationToken = default)
    {
        var e = await LoadAsync(organizationId, id, track: false, cancellationToken);
        if (e is null)
        {
            return Result<DoorPassDto>.Failure("Event not found.");
        }
        if (e.Status != AssessEventStatus.Published)
        {
            return Result<DoorPassDto>.Failure("Publish the event before checking people in.");
        }

        // The pass is made from the current DoorToken, an expiry DoorPassValidity from now, and
        // DoorPassKey, and it is returned together with that expiry.
        var expiresAt = DateTimeOffset.UtcNow.Add(DoorPassValidity);
        return Result<DoorPassDto>.Success(new DoorPassDto { Pass = AssessDoorPass.Make(e.DoorToken, expiresAt, DoorPassKey), ExpiresAt = expiresAt });
    }

    // ---- The public surface ----------------------------------

    public async Task<SitOutcome<PublicEventDto>> PublicInfoAsync(string organisation, string slug, CancellationToken cancellationToken = default)
    {
        var e = await FindPublicAsync(organisation, slug, cancellationToken);
        if (e is null)
        {
            return SitOutcome<PublicEventDto>.Fail(404, "This address does not lead to an event.");
        }

        var org = e.Organization;
        var taken = await PlacesTakenAsync(e.Id, cancellationToken);
        var perType = await PlacesByTypeAsync(e.Id, cancellationToken);
        var now = DateTimeOffset.UtcNow;
        // EffectiveStatus combines the stored status, the places taken and the current time into
        // one of the strings matched below.
        var status = EffectiveStatus(e, taken, now);
        // Both Open and Full count as open; Full only changes whether a new registration goes onto
        // the waitlist.
        var open = status is "Open" or "Full";
        var full = status == "Full";

        // A plan-full event shows "Sold out" and opens no waitlist.
        var planFull = open && await RegistrationLimitProblemAsync(e.OrganizationId, e.Id, false, cancellationToken) is not null;

        // Arm order matters. For a Full event, a full plan gives "Sold out" whatever
        // WaitlistEnabled says; otherwise it is "Full" with a waitlist and "Sold out" without.
        // Live shows as Closed, and any status not listed shows as Cancelled.
        var state = status switch
        {
            "Open" => "Open",
            _ when planFull => "Sold out",
            "Full" => e.WaitlistEnabled ? "Full" : "Sold out",
            "Closed" => "Closed",
            "Live" => "Closed",
            "Past" => "Past",
            _ => "Cancelled",
        };

        var entitlements = await AssessEntitlements.ForAsync(_db, org.Id, cancellationToken);
        // The brand colour is used only when one is set and the organisation's entitlements
        // include a custom colour. The banner is gated by its own entitlement.
        var colour = !string.IsNullOrEmpty(org.BrandColor) && entitlements.CustomColour ? org.BrandColor : null;

        // CanRegister is true for an Open event, or for a Full one with the waitlist enabled, as
        // long as the plan is not full. For a Full event with a waitlist and room in the plan,
        // CanRegister and WaitlistOpen are both true.
        return SitOutcome<PublicEventDto>.Success(new PublicEventDto
        {
            Currency = AssessCurrency.CodeFor(org.Country),
            OrganisationName = org.Name,
            LogoUrl = org.LogoUrl,
            BannerUrl = entitlements.Banner ? org.BannerUrl : null,
            BrandColor = colour,
            Title = e.Title,
            Description = e.Description,
            StartsAt = e.StartsAt,
            EndsAt = e.EndsAt,
            IsOnline = e.IsOnline,
            VenueName = e.VenueName,
            VenueAddress = e.VenueAddress,
            State = state,
            CanRegister = open && !planFull && (!full || e.WaitlistEnabled),
            WaitlistOpen = full && e.WaitlistEnabled && !planFull,          // there IS a waitlist to join
            MaxGuests = e.MaxGuestsPerRegistration,
            RequirePhone = e.RequirePhone,
            ContactEmail = e.ContactEmail,
            ContactPhone = e.ContactPhone,
            TicketTypes = e.TicketTypes.OrderBy(t => t.SortOrder).Select(t => ToPublicTicketType(t, perType)).ToList(),
            Fields = e.Fields.OrderBy(f => f.SortOrder).Select(f => new PublicEventFieldDto
            {
                Id = f.Id,
                Label = f.Label,
                Type = f.Type.ToString(),
                Options = f.Options,
                IsRequired = f.IsRequired,
                HelpText = f.HelpText,
            }).ToList(),
        });
    }

    public async Task<SitOutcome<RegisteredDto>> RegisterAsync(string organisation, string slug, RegisterForEventRequest request, CancellationToken cancellationToken = default)
    {
        var found = await FindPublicAsync(organisation, slug, cancellationToken);
        if (found is null)
        {
            return SitOutcome<RegisteredDto>.Fail(404, "This address does not lead to an event.");
        }

        // Name and email are trimmed before checking. Unlike the import, email is required here
        // because the ticket is sent to it.
        var name = (request.Name ?? string.Empty).Trim();
        if (name.Length == 0)
        {
            return SitOutcome<RegisteredDto>.Fail(400, "Enter your name.");
        }
        if (name.Length > 200)
        {
            return SitOutcome<RegisteredDto>.Fail(400, "That name is too long.");
        }
        var email = (request.Email ?? string.Empty).Trim();
        if (email.Length == 0)
        {
            return SitOutcome<RegisteredDto>.Fail(400, "Enter your email address. Your ticket is sent there.");
        }
        if (email.Length > 256 || !EmailPattern.IsMatch(email))
        {
            return SitOutcome<RegisteredDto>.Fail(400, "That email address is not valid.");
        }
        string? phone = NormalisePhone(request.Phone, out var phoneError);
        if (phoneError is not null)
        {
            return SitOutcome<RegisteredDto>.Fail(400, phoneError);
        }
        // A phone number is only demanded when the event requires one; a blank phone with no error
        // passes through as null.
        if (found.RequirePhone && phone is null)
        {
            return SitOutcome<RegisteredDto>.Fail(400, "Enter a phone number the organiser can reach you on.");
        }
        // The limit is the event's own MaxGuestsPerRegistration, with no MaxGuests cap. A limit of
        // 0 gets its own message.
        if (request.Guests < 0 || request.Guests > found.MaxGuestsPerRegistration)
        {
            return SitOutcome<RegisteredDto>.Fail(400, found.MaxGuestsPerRegistration == 0
                ? "This event does not take guests."
                : $"You can bring up to {found.MaxGuestsPerRegistration} guests.");
        }

        // The attempt object keeps its mails, failure, token, status and pending payment id across
        // retries; they are read once the loop ends.
        var attempt = new RegisterAttempt(this, found, request, name, email, phone);
        await RetryAsync(attempt.RunAsync, cancellationToken);
        var (mails, failed, tokenOut, statusOut, pendingRegId) =
            (attempt.mails, attempt.failed, attempt.tokenOut, attempt.statusOut, attempt.pendingRegId);

        if (failed is not null)
        {
            return failed;
        }

        // A registration waiting for payment returns its id without sending any mail and without a
        // ticket token.
        if (pendingRegId != Guid.Empty)
        {
            return SitOutcome<RegisteredDto>.Success(new RegisteredDto
            {
                Status = AssessRegistrationStatus.PendingPayment.ToString(),
                NeedsPayment = true,
                RegistrationId = pendingRegId,
            });
        }

        await SendAsync(mails, cancellationToken);           // after the save has committed
        return SitOutcome<RegisteredDto>.Success(new RegisteredDto
        {
            Token = tokenOut,
            Status = statusOut.ToString(),
        });
    }

    public async Task<SitOutcome<TicketDto>> TicketAsync(string token, CancellationToken cancellationToken = default)
    {
        // Read untracked. An unknown token gets a 404, and a found registration is mapped by
        // ToTicketAsync.
        var r = await FindByTokenAsync(token, track: false, cancellationToken);
        return r is null
            ? SitOutcome<TicketDto>.Fail(404, "This ticket link is not valid.")
            : SitOutcome<TicketDto>.Success(await ToTicketAsync(r, cancellationToken));
    }
}
