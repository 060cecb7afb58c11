/*
 * Saves an edit to an event in one attempt, with data going from the database through checks to
 * two saves. It loads the event and its registrations and refuses any change those registrations
 * rule out, returning a message string instead of throwing; null means the save went through. It
 * then applies the request, raises the revision, saves, promotes the waitlist and saves again.
 * Mails are queued into a list the caller owns. The static helpers build the public ticket-type
 * view, the cancellation letter and the guest-import row results, and match an import row to a
 * ticket type.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Assess;

public partial class AssessEventService : IAssessEventService
{
    /// <summary>
    /// One attempt at saving an event. The mail list is emptied first, so an attempt that is run again does not
    /// send what an earlier one queued.
    /// </summary>
    /// <returns>Null when the event was saved, otherwise why it was not.</returns>
    private async Task<string?> TryUpdateAsync(
        Guid organizationId, Guid id, SaveAssessEventRequest request, List<PendingMail> mails, CancellationToken ct)
    {
        mails.Clear();

        var e = await LoadAsync(organizationId, id, true, ct);
        if (e == null) return "Event not found.";
        if (e.Status == AssessEventStatus.Cancelled) return "A cancelled event cannot be changed.";

        // The ids of the ticket types already on the event are passed to validation together with
        // the organisation's currency.
        var existingTypeIds = e.TicketTypes.Select(t => t.Id).ToHashSet();
        var failure = Validate(request, existingTypeIds, await AssessCurrency.ForOrganizationAsync(_db, organizationId, ct));
        if (failure != null) return failure;

        // Entitlements and terms are checked only when at least one requested type has a price
        // above zero, so free events skip both lookups.
        if (request.TicketTypes.Any(t => t.PriceMinor > 0))
        {
            var entitlements = await AssessEntitlements.ForAsync(_db, organizationId, ct);
            if (!entitlements.Payments || !await TermsAcceptedAsync(organizationId, ct))
            {
                return entitlements.Say(
                    "Your plan does not include taking payments, or the payment terms have not been accepted, so tickets must stay free.",
                    "Taking payments is");
            }
        }

        // All registrations of every status are loaded untracked; the checks below filter them by
        // status where it matters.
        var regs = await _db.AssessEventRegistrations
            .AsNoTracking()
            .Where(r => r.EventId == id)
            .Select(r => new RegLite(r.EventId, r.TicketTypeId, r.Status, r.Guests, r.AdmittedCount))
            .ToListAsync(ct);

        var counts = CountsOf(regs);
        // Capacity is checked only when the request sets one.
        if (request.Capacity is { } capacity && capacity < counts.Going)
            return $"{counts.Going} places are already taken. The capacity cannot be lower than that.";

        foreach (var type in request.TicketTypes)
        {
            if (type.Id is { } typeId && type.Quantity is { } quantity)
            {
                // Each going registration holds one place plus its guests: two registrations with
                // 2 and 0 guests take 3 places, so a quantity of 2 is refused.
                var taken = regs
                    .Where(r => r.TicketTypeId == typeId && r.Status == AssessRegistrationStatus.Going)
                    .Sum(r => 1 + r.Guests);
                if (quantity < taken)
                    return $"{taken} places of {type.Name} are already taken. The number cannot be lower than that.";
            }
        }

        // A type is removed when no requested type carries its id; new types without an id never
        // match one.
        var removed = e.TicketTypes.Where(t => request.TicketTypes.All(r => r.Id != t.Id)).ToList();
        // Any registration blocks removal, whatever its status.
        if (removed.Any(t => regs.Any(r => r.TicketTypeId == t.Id)))
            return "A ticket type that people have registered for cannot be removed.";

        if (regs.Count > 0 && FieldsChanged(e, request))
            return "The questions on the form cannot change once someone has registered.";

        Apply(e, request);
        // The current types are passed as a separate list, apart from the collection that is being
        // changed.
        ApplyTicketTypes(e, request, e.TicketTypes.ToList());
        // Form fields are written only while nobody has registered, matching the rule above.
        if (regs.Count == 0) ApplyFields(e, request);

        e.Revision++;
        e.UpdatedAt = DateTimeOffset.UtcNow;
        // The edits are stored before waitlist promotion runs; whatever promotion changes is
        // stored by the second save.
        await _db.SaveChangesAsync(ct);

        await PromoteWaitlistAsync(e, mails, ct);
        await _db.SaveChangesAsync(ct);
        return null;
    }

    /// <summary>A ticket type as the public page shows it, available while its own count is not used up.</summary>
    private static PublicEventTicketTypeDto ToPublicTicketType(AssessEventTicketType t, Dictionary<Guid, int> perType)
        => new PublicEventTicketTypeDto
        {
            Id = t.Id,
            Name = t.Name,
            Description = t.Description,
            PriceMinor = t.PriceMinor,
            Available = t.Quantity is not { } quantity || perType.GetValueOrDefault(t.Id) < quantity
        };

    /// <summary>The letter telling one registered person that the event has been cancelled.</summary>
    private static PendingMail EventCancelledMail(AssessEvent e, string email, string name, string organisation, string contact)
        => new PendingMail(
            email,
            name,
            e.Title + " has been cancelled",
            AssessEmails.EventCancelledHtml(organisation, e.Title, name, contact),
            null);

    /// <summary>What happened to one row of a guest import.</summary>
    private static AssessGuestImportRowDto ImportRowResult(AssessGuestImportRow row, string outcome, string message, string typeName)
        => new AssessGuestImportRowDto
        {
            Row = row.Row,
            Name = row.Name,
            TicketType = typeName,
            Outcome = outcome,
            Message = message
        };

    /// <summary>Whether an imported row names this ticket type, ignoring case and surrounding spaces.</summary>
    private static bool NamesTicketType(AssessEventTicketType t, AssessGuestImportRow row)
        => string.Equals(t.Name.Trim(), row.TicketType.Trim(), StringComparison.OrdinalIgnoreCase);
}
