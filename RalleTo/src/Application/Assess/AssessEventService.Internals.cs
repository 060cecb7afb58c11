using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// <summary>
/// Organisation events: registrations and tickets, check-in at the door, and the plan limits
/// that apply to them. Money for paid tickets only flows once the organisation has accepted
/// Renvovex's payment terms.
/// </summary>
public partial class AssessEventService : IAssessEventService
{
    /// <summary>
    /// Lets people on a ticket through the door. `count` is how many of a group arrived; left out,
    /// it is everyone on the ticket who is still outside. The read, the check and the save are
    /// retried together on contention.
    /// </summary>
    private async Task<Result> AdmitCoreAsync(Guid eventId, Guid registrationId, int? count, string by, Guid? userId, string via, CancellationToken cancellationToken)
    {
        string? failure = null;

        await RetryAsync(async ct =>
        {
            // Reset on every attempt, so a message left by an earlier attempt that hit a conflict
            // cannot outlive a later successful save.
            failure = null;

            AssessEvent? e = await _db.AssessEvents.AsNoTracking().FirstOrDefaultAsync(x => x.Id == eventId, ct);
            // Loaded tracked, so the change to AdmittedCount is saved. A save that clashes with
            // another door throws DbUpdateConcurrencyException, and RetryAsync then reruns this
            // whole body.
            AssessEventRegistration? reg = await _db.AssessEventRegistrations.FirstOrDefaultAsync(r => r.Id == registrationId && r.EventId == eventId, ct);
            if (e is null || reg is null) { failure = "Registration not found."; return false; }

            failure = CheckInProblem(e);
            if (failure is not null) return false;
            if (reg.Status != AssessRegistrationStatus.Going)
            {
                failure = reg.Status == AssessRegistrationStatus.Waitlisted
                    ? "This person is on the waitlist and has no place."
                    : "This ticket was cancelled.";
                return false;
            }

            var remaining = reg.Places - reg.AdmittedCount;
            if (remaining <= 0) { failure = "Everyone on this ticket is already in."; return false; }

            // With no count given, everyone still outside goes in. A given count is held between 1
            // and the number outside. For example, with Places 4 and AdmittedCount 1, 3 are
            // outside: null lets in 3, 5 lets in 3, and 0 or a negative number lets in 1.
            var letIn = count is null ? remaining : Math.Clamp(count.Value, 1, remaining);
            reg.AdmittedCount += letIn;
            // Only the first arrival sets this, so later partial admits keep the time the ticket
            // was first used.
            reg.CheckedInAt ??= DateTimeOffset.UtcNow;
            reg.UpdatedAt = DateTimeOffset.UtcNow;

            _db.AssessEventCheckIns.Add(new AssessEventCheckIn
            {
                EventId = eventId,
                RegistrationId = reg.Id,
                Kind = AssessCheckInKind.Admit,
                Count = letIn,
                ByName = Truncate(by.Trim(), 200) ?? "Door",
                ByUserId = userId,
                Via = via
            });

            await _db.SaveChangesAsync(ct);
            return true;
        }, cancellationToken);

        return failure is null ? Result.Success() : Result.Failure(failure);
    }

    /// <summary>
    /// Runs a read-check-save inside a transaction, retried as a whole on a concurrency conflict
    /// (up to four attempts). `body` reloads what it needs and reports whether it saved.
    /// </summary>
    private async Task<bool> RetryAsync(Func<CancellationToken, Task<bool>> body, CancellationToken cancellationToken)
    {
        // Attempts 1 to 3 swallow a concurrency conflict and loop. On the fourth attempt the
        // filter is false, so the exception reaches the caller. The loop has no other exit than
        // return or throw.
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                var result = false;
                // The transaction delegate returns no value, so the body's answer is captured here
                // and returned once the transaction has finished.
                await _db.ExecuteInTransactionAsync(async ct => { result = await body(ct); }, cancellationToken);
                return result;
            }
            catch (DbUpdateConcurrencyException) when (attempt < 4) { }
        }
    }

    /// <summary>Puts everyone on a ticket back outside, for a door that let it through by mistake.</summary>
    private async Task<Result> UndoCoreAsync(Guid eventId, Guid registrationId, string by, Guid? userId, string via, CancellationToken cancellationToken)
    {
        string? failure = null;

        await RetryAsync(async ct =>
        {
            failure = null;

            AssessEvent? e = await _db.AssessEvents.AsNoTracking().FirstOrDefaultAsync(x => x.Id == eventId, ct);
            AssessEventRegistration? reg = await _db.AssessEventRegistrations.FirstOrDefaultAsync(r => r.Id == registrationId && r.EventId == eventId, ct);
            if (e is null || reg is null) { failure = "Registration not found."; return false; }

            // This path never consults CheckInProblem, so an entry can be taken back even after
            // the event is cancelled or the door has closed.
            if (reg.AdmittedCount == 0)
            {
                failure = "Nobody on this ticket has been let in.";
                return false;
            }

            // Undo always clears the whole ticket, not one person. With AdmittedCount 3, one Undo
            // row with Count 3 is written and the count goes to 0.
            var removed = reg.AdmittedCount;
            reg.AdmittedCount = 0;
            reg.CheckedInAt = null;
            reg.UpdatedAt = DateTimeOffset.UtcNow;

            _db.AssessEventCheckIns.Add(new AssessEventCheckIn
            {
                EventId = eventId,
                RegistrationId = reg.Id,
                Kind = AssessCheckInKind.Undo,
                Count = removed,
                ByName = Truncate(by.Trim(), 200) ?? "Door",
                ByUserId = userId,
                Via = via
            });

            await _db.SaveChangesAsync(ct);
            // Written after the check-in save and inside the same transaction and retry, so a
            // retried attempt writes its audit entry again only together with its own save.
            await AssessAudit.RecordAndSaveAsync(_db, "event.admit-undone", $"Took back an entry for {reg.Name}.", e.OrganizationId, null, by, "Info", null, null, null, null, "event", e.Id, ct);
            return true;
        }, cancellationToken);

        return failure is null ? Result.Success() : Result.Failure(failure);
    }

    /// <summary>Why an event cannot be let in right now, or null when it can be.</summary>
    private static string? CheckInProblem(AssessEvent e)
    {
        if (e.Status == AssessEventStatus.Cancelled) return "This event was cancelled.";
        if (e.Status == AssessEventStatus.Draft) return "This event has not been published.";
        // The door stays open for DoorGrace after the event's end.
        if (DateTimeOffset.UtcNow >= EndOf(e) + DoorGrace) return "This event is over, so check-in is closed.";
        return null;
    }

    /// <summary>
    /// Why the plan does not allow another event, or null when it does: events must be in the plan,
    /// and the number already created must be under the plan's maximum.
    /// </summary>
    public static string? CreateProblem(AssessEntitlements entitlements, int eventsNow)
    {
        if (!entitlements.Events) { return entitlements.Say(EventsNotInPlan, "Events are"); }

        // A limit of 0 refuses every new event. Reaching the maximum exactly also refuses: with
        // max 5 and eventsNow 5, no sixth event is allowed.
        if (entitlements.MaxEvents is { } max && eventsNow >= max)
        {
            return $"Your plan allows {max} {(max == 1 ? "event" : "events")} and you have {eventsNow}. Delete a draft you no longer need, or choose a bigger plan under Billing.";
        }

        return null;
    }

    private async Task<string?> RegistrationLimitProblemAsync(Guid organizationId, Guid eventId, bool forStaff, CancellationToken ct)
    {
        var ents = await AssessEntitlements.ForAsync(_db, organizationId, ct);
        if (ents.MaxRegistrationsPerEvent is not { } max) { return null; }

        // This counts registrations, not people, and waitlisted ones count toward the limit. Only
        // cancelled registrations free a slot.
        var have = await _db.AssessEventRegistrations.CountAsync(r => r.EventId == eventId && r.Status != AssessRegistrationStatus.Cancelled, ct);
        if (have < max) { return null; }

        // Staff see the plan limit and how to raise it. The public sees only that the event is
        // full.
        return forStaff
            ? $"This event has reached the {max} registrations your plan allows. Cancel a registration, or choose a bigger plan under Billing."
            : "This event is not taking any more registrations.";
    }

    /// <summary>Counts from the registrations themselves.</summary>
    private static AssessEventCountsDto CountsOf(IEnumerable<RegLite> regs)
    {
        // Materialised once, because the figures below enumerate the rows five times.
        var rows = regs as IList<RegLite> ?? [.. regs];
        return new AssessEventCountsDto
        {
            Going = rows.Where(r => r.Status == AssessRegistrationStatus.Going).Sum(r => 1 + r.Guests),
            GoingRegistrations = rows.Count(r => r.Status == AssessRegistrationStatus.Going),
            Waitlisted = rows.Count(r => r.Status == AssessRegistrationStatus.Waitlisted),
            Cancelled = rows.Count(r => r.Status == AssessRegistrationStatus.Cancelled),
            Admitted = rows.Where(r => r.Status != AssessRegistrationStatus.Cancelled).Sum(r => r.AdmittedCount)
        };
    }

    /// <summary>What a cap on this event is measured in: everyone on a current ticket.</summary>
    private async Task<int> PlacesTakenAsync(Guid eventId, CancellationToken ct) =>
        await _db.AssessEventRegistrations
            .Where(r => r.EventId == eventId && (r.Status == AssessRegistrationStatus.Going || r.Status == AssessRegistrationStatus.PendingPayment))
            .SumAsync(r => (int?)(1 + r.Guests), ct) ?? 0;

    /// <summary>
    /// Loads an organisation's event with its ticket types and fields, tracked only when asked.
    /// </summary>
    private async Task<AssessEvent?> LoadAsync(Guid organizationId, Guid id, bool track, CancellationToken ct)
    {
        IQueryable<AssessEvent> q = _db.AssessEvents
            .Include(e => e.TicketTypes)
            .Include(e => e.Fields);
        if (!track) q = q.AsNoTracking();
        return await q.FirstOrDefaultAsync(e => e.Id == id && e.OrganizationId == organizationId && e.DeletedAt == null, ct);
    }

    private Task<bool> OwnsAsync(Guid organizationId, Guid id, CancellationToken ct) =>
        _db.AssessEvents.AnyAsync(e => e.Id == id && e.OrganizationId == organizationId && e.DeletedAt == null, ct);

    /// <summary>
    /// The published event an address names, under an approved organisation's slug. Drafts are
    /// not found here.
    /// </summary>
    private async Task<AssessEvent?> FindPublicAsync(string organisation, string slug, CancellationToken ct)
    {
        // Both parts are trimmed and lower-cased before matching, and null is treated as empty.
        // Stored slugs must therefore be lower case to be found.
        string org = (organisation ?? "").Trim().ToLowerInvariant();
        string key = (slug ?? "").Trim().ToLowerInvariant();
        if (org.Length == 0 || key.Length == 0) { return null; }

        AssessEvent? e = await _db.AssessEvents.AsNoTracking()
            .Include(x => x.Organization)
            .Include(x => x.TicketTypes)
            .Include(x => x.Fields)
            .FirstOrDefaultAsync(x => x.Slug == key && x.Organization.Slug == org && x.DeletedAt == null, ct);

        // Cancelled events are still returned here. Only drafts and organisations that are not
        // approved are hidden.
        return e is null || e.Status == AssessEventStatus.Draft || e.Organization.Status != AssessOrganizationStatus.Approved ? null : e;
    }

    /// <summary>Finds the published event of an approved organisation that a door token opens.</summary>
    private async Task<AssessEvent?> FindByDoorAsync(string token, CancellationToken ct)
    {
        // Blank or over-long tokens are refused before any query is made.
        if (string.IsNullOrWhiteSpace(token) || token.Length > 64) { return null; }

        AssessEvent? e = await _db.AssessEvents.AsNoTracking()
            .Include(x => x.Organization)
            .FirstOrDefaultAsync(x => x.DoorToken == token && x.DeletedAt == null, ct);

        return e is null || e.Status == AssessEventStatus.Draft || e.Organization.Status != AssessOrganizationStatus.Approved ? null : e;
    }

    private async Task<AssessEventRegistration?> FindByTokenAsync(string token, bool track, CancellationToken ct)
    {
        Guid? registrationId = AssessTicketToken.Read(token?.Trim(), TicketKey);
        if (registrationId is null) { return null; }

        IQueryable<AssessEventRegistration> q = _db.AssessEventRegistrations
            .Include(r => r.TicketType)
            .Include(r => r.Event).ThenInclude(e => e.Organization);
        if (!track) q = q.AsNoTracking();
        AssessEventRegistration? reg = await q.FirstOrDefaultAsync(r => r.Id == registrationId, ct);
        // Unlike the door lookup, this does not check the organisation's status. It hides only
        // deleted and draft events.
        return reg is not null && reg.Event.DeletedAt is null && reg.Event.Status != AssessEventStatus.Draft ? reg : null;
    }

    private Task<bool> TermsAcceptedAsync(Guid organizationId, CancellationToken ct) =>
        _db.AssessOrganizations.AsNoTracking().Where(o => o.Id == organizationId).Select(o => o.PaymentTermsAcceptedAt != null).FirstAsync(ct);

    private async Task<string> OrganisationSlugAsync(Guid organizationId, CancellationToken ct) =>
        await _db.AssessOrganizations.AsNoTracking().Where(o => o.Id == organizationId).Select(o => o.Slug).FirstAsync(ct);

    private string PublicLink(string organisationSlug, string eventSlug) => $"{_baseUrl}/events/{organisationSlug}/{eventSlug}";

    private string TicketLink(AssessEventRegistration reg) => _baseUrl + "/events/t/" + AssessTicketToken.Make(reg.Id, TicketKey);

    private string DoorLink(string doorToken) => _baseUrl + "/events/d/" + doorToken;

    private async Task<AssessEventRegistration> NewRegistrationAsync(
        AssessEvent e,
        AssessEventTicketType type,
        string name,
        string email,
        string phone,
        int guests,
        AssessRegistrationStatus status,
        AssessRegistrationSource source,
        string? note,
        List<AssessEventRegistrationAnswer> answers,
        CancellationToken ct)
    {
        var reg = new AssessEventRegistration
        {
            EventId = e.Id,
            TicketTypeId = type.Id,
            Name = name,
            Email = email,
            Phone = phone,
            Guests = guests,
            Status = status,
            Source = source,
            Note = Truncate(note?.Trim(), 500),
            TicketCode = await NewCodeAsync(e.Id, ct),
            WaitlistedAt = status == AssessRegistrationStatus.Waitlisted ? DateTimeOffset.UtcNow : null,
            Answers = answers
        };
        _db.AssessEventRegistrations.Add(reg);
        return reg;
    }

    private async Task<string> NewCodeAsync(Guid eventId, CancellationToken ct)
    {
        // Uniqueness is per event only, and it is checked before insert rather than reserved.
        // After 20 clashes the call throws.
        for (var attempt = 0; attempt < 20; attempt++)
        {
            var code = AssessCodes.Generate(CodeLength, AssessCodeStyle.Mixed);
            if (!await _db.AssessEventRegistrations.AnyAsync(r => r.EventId == eventId && r.TicketCode == code, ct)) return code;
        }

        throw new InvalidOperationException("Could not make a unique ticket code.");
    }

    /// <summary>URL-safe random token, far too long to guess.</summary>
    private static string NewToken()
    {
        var bytes = System.Security.Cryptography.RandomNumberGenerator.GetBytes(32);
        // Base64url without padding: 32 bytes give 43 characters, safe in a path segment.
        return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    /// <summary>A plain six-digit code.</summary>
    private static string NewDoorCode()
    {
        // Any value from 0 to 999999, zero-padded to six digits, so 42 becomes "000042".
        return System.Security.Cryptography.RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>A SHA-256 digest of a door code, so the plain code need not be kept.</summary>
    private static string HashDoorCode(string code) =>
        Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(code)));
}
