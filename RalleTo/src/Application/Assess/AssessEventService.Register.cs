using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public partial class AssessEventService
{
    private sealed partial class RegisterAttempt(
        AssessEventService service, AssessEvent found, RegisterForEventRequest request,
        string name, string email, string? phone)
    {
        public readonly List<PendingMail> mails = [];
        public SitOutcome<RegisteredDto>? failed;
        public string tokenOut = string.Empty;
        public AssessRegistrationStatus statusOut = AssessRegistrationStatus.Going;
        public Guid pendingRegId = Guid.Empty;

        /// <summary>One attempt at the registration. It starts from a clean slate each time: queued mails
        /// and any earlier failure are dropped. <c>false</c> leaves the reason in <c>failed</c>.</summary>
        public async Task<bool> RunAsync(CancellationToken ct)
        {
            mails.Clear();
            failed = null;

            var e = await service._db.AssessEvents.Include(x => x.TicketTypes).Include(x => x.Fields)
                .FirstAsync(x => x.Id == found.Id, ct);

            // A draft is somebody's working copy and a past event has happened — neither is on sale.
            var now = DateTimeOffset.UtcNow;
            if (e.Status != AssessEventStatus.Published || e.DeletedAt is not null)
            {
                failed = SitOutcome<RegisteredDto>.Fail(404, "This event is not taking registrations.");
                return false;
            }
            if (now >= RegistrationEnds(e) || now >= EndOf(e))
            {
                failed = SitOutcome<RegisteredDto>.Fail(409, "Registration for this event has closed.");
                return false;
            }

            var wanted = request.TicketTypeId;
            var t = wanted is not null
                ? e.TicketTypes.FirstOrDefault(x => x.Id == wanted)
                : e.TicketTypes.OrderBy(x => x.SortOrder).FirstOrDefault();
            if (t is null)
            {
                failed = SitOutcome<RegisteredDto>.Fail(400, "Choose a ticket type.");
                return false;
            }

            // A paid sale needs both the payments entitlement and the organiser's accepted payment terms;
            // a free ticket asks for neither.
            var paid = t.PriceMinor > 0;
            if (paid)
            {
                var entitlements = await AssessEntitlements.ForAsync(service._db, e.OrganizationId, ct);
                var terms = await service._db.AssessOrganizations.AsNoTracking()
                    .Where(o => o.Id == e.OrganizationId)
                    .Select(o => o.PaymentTermsAcceptedAt != null).FirstAsync(ct);
                if (!entitlements.Payments || !terms)
                {
                    failed = SitOutcome<RegisteredDto>.Fail(409, "This organiser is not taking payments right now.");
                    return false;
                }
            }

            var answers = new List<AssessEventRegistrationAnswer>();
            foreach (var f in e.Fields.OrderBy(f => f.SortOrder))
            {
                // A missing answer, a null value and a whitespace-only value are all treated as
                // empty, and the required check is applied to each.
                var given = request.Answers?.FirstOrDefault(a => a.FieldId == f.Id)?.Value?.Trim() ?? "";
                if (given.Length == 0)
                {
                    if (f.IsRequired) { failed = SitOutcome<RegisteredDto>.Fail(400, $"{f.Label} is required."); return false; }
                    continue;
                }

                var problem = ValidateAnswer(f, given);
                if (problem is not null) { failed = SitOutcome<RegisteredDto>.Fail(400, problem); return false; }

                // The question as it stood on sale day — see AssessEventRegistrationAnswer.
                answers.Add(new AssessEventRegistrationAnswer { SortOrder = answers.Count, Label = f.Label, Value = given });
            }

            // Emails are compared case-insensitively on both sides; cancelled registrations free
            // the address for a new sign-up.
            var lower = email.ToLowerInvariant();
            var sameEmail = await service._db.AssessEventRegistrations.AnyAsync(r =>
                r.EventId == e.Id &&
                r.Status != AssessRegistrationStatus.Cancelled &&
                r.Email != null &&
                r.Email.ToLower() == lower, ct);
            if (sameEmail)
            {
                failed = SitOutcome<RegisteredDto>.Fail(409, "This email address is already registered for this event. Check your inbox for the ticket, or use another address.");
                return false;
            }

            // The false argument is passed to the organiser limit check for every online attempt;
            // a non-null result is the message shown to the registrant.
            var limited = await service.RegistrationLimitProblemAsync(e.OrganizationId, e.Id, false, ct);
            if (limited is not null)
            {
                failed = SitOutcome<RegisteredDto>.Fail(409, limited);
                return false;
            }

            // The party is the registrant plus their guests, so with 2 guests here is 3 and every
            // capacity check below counts 3 places.
            var here = 1 + request.Guests;
            // Capacity is for the room; the ticket's quantity is for the ticket. Both must allow the seat.
            if (e.Capacity is { } cap1 && here > cap1)
            {
                failed = SitOutcome<RegisteredDto>.Fail(400, "That is more people than the event can hold.");
                return false;
            }
            if (t.Quantity is { } ceilingQty)
            {
                // A ticket type with no places yet is absent from the map and counts as zero.
                var bought = (await service.PlacesByTypeAsync(e.Id, ct)).GetValueOrDefault(t.Id);
                if (bought + here > ceilingQty)
                {
                    // Bought can exceed the quantity if the quantity was lowered after sales, so
                    // the remaining count is tested with <= 0 rather than == 0.
                    failed = SitOutcome<RegisteredDto>.Fail(409,
                        ceilingQty - bought <= 0 ? $"{t.Name} tickets are sold out." : $"Only {ceilingQty - bought} {t.Name} places are left.");
                    return false;
                }
            }

            // Room capacity is checked against places already taken across all ticket types,
            // unlike the per-type count above; a request can pass the ticket quantity and still be
            // over the room.
            var floor = await service.PlacesTakenAsync(e.Id, ct);
            var overCapacity = e.Capacity is { } cap && floor + here > cap;

            if (paid)
            {
                // A paid ticket waits for its payment and is never put on the waiting list: when the
                // room cannot hold it, it is refused.
                if (overCapacity)
                {
                    // The message tells apart a room with no places left from one with some places
                    // but fewer than the party; for example, capacity 50 with 48 taken and a party
                    // of 3 reports 2 places left.
                    failed = SitOutcome<RegisteredDto>.Fail(409, e.Capacity is { } cap2 && cap2 - floor <= 0
                        ? "This event is sold out."
                        : $"Only {e.Capacity - floor} places are left, which is fewer than you asked for.");
                    return false;
                }

                var pending = await service.NewRegistrationAsync(e, t, name, email, phone, request.Guests,
                    AssessRegistrationStatus.PendingPayment, AssessRegistrationSource.Online, null, answers, ct);
                // Each saved change to the event's registrations bumps its revision before saving,
                // so the new registration and the revision are written in the same SaveChanges.
                e.Revision += 1;
                await service._db.SaveChangesAsync(ct);
                // A paid registration returns only its id here: no ticket token or mail is
                // produced until payment, and statusOut and tokenOut are left unset on this path.
                pendingRegId = pending.Id;
                return true;
            }

            // A free ticket that does not fit goes on the waiting list, unless the event keeps none.
            if (overCapacity && !e.WaitlistEnabled)
            {
                failed = SitOutcome<RegisteredDto>.Fail(409, e.Capacity is { } cap3 && cap3 - floor <= 0
                    ? "This event is full."
                    : $"Only {e.Capacity - floor} places are left, which is fewer than you asked for.");
                return false;
            }
            // A waitlisted free registration is still saved and still gets a ticket token; only
            // the email differs.
            var status = overCapacity ? AssessRegistrationStatus.Waitlisted : AssessRegistrationStatus.Going;

            var r = await service.NewRegistrationAsync(e, t, name, email, phone, request.Guests, status,
                AssessRegistrationSource.Online, null, answers, ct);
            e.Revision += 1;
            await service._db.SaveChangesAsync(ct);

            tokenOut = AssessTicketToken.Make(r.Id, service.TicketKey);
            statusOut = status;
            // The ticket follows the seat; a waitlisted attendee is told they are waiting.
            mails.Add(status == AssessRegistrationStatus.Going
                ? await service.TicketMailAsync(e, r, ct)
                : await service.WaitlistMailAsync(e, r, ct));
            return true;
        }
    }
}
