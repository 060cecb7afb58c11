/*
 * Cancels an organization's event and works out who is owed a lifecycle notice. CancelAsync loads
 * the event tracked, marks it cancelled, saves, records an audit entry, then mails each active
 * registrant with an address and returns the refreshed DTO. DoorCodeRecipientsAsync builds a
 * deduplicated recipient list from the event's creator and contact address, falling back to the
 * organization's earliest-created user when neither yields a valid address. Both methods work
 * through the shared _db context.
 */
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using System.Numerics;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text.Json;

namespace RalleTo.Application.Assess;

/// <summary>
/// Everything an organization does with its events.
/// </summary>
public partial class AssessEventService : IAssessEventService
{

    public async Task<Result<AssessEventDto>> CancelAsync(Guid organizationId, Guid id, CancellationToken cancellationToken = default)
    {
        AssessEvent? e = await LoadAsync(organizationId, id, track: true, cancellationToken);
        if (e == null) { return Result<AssessEventDto>.Failure("Event not found."); }
        // Cancelling an already cancelled event succeeds with the current DTO and sends no mail
        // again.
        if (e.Status == AssessEventStatus.Cancelled) { return Result<AssessEventDto>.Success(await ToDtoAsync(e, cancellationToken)); }
        if (e.Status == AssessEventStatus.Draft) { return Result<AssessEventDto>.Failure("A draft has nothing to cancel. Delete it instead."); }
        e.Status = AssessEventStatus.Cancelled;
        e.UpdatedAt = DateTimeOffset.UtcNow;
        // The status change is saved before the audit entry and the mails, so a failed send still
        // leaves the event cancelled.
        await _db.SaveChangesAsync(cancellationToken);
        await AssessAudit.RecordAndSaveAsync(_db, "event.cancelled", $"Cancelled the event {e.Title}.", organizationId: organizationId, outcome: "Info", entityType: "event", entityId: e.Id, cancellationToken: cancellationToken);
        string organisation = await _db.AssessOrganizations.AsNoTracking()
            .Where(o => o.Id == organizationId).Select(o => o.Name).FirstAsync(cancellationToken);
        // The e-mail address is preferred over the phone as the contact shown in the notice; with
        // neither, an empty string is passed.
        string? contact = e.ContactEmail ?? e.ContactPhone;
        // Everyone who registered is told it's off.
        var regs = await _db.AssessEventRegistrations.AsNoTracking()
            .Where(r => r.EventId == id && r.Status != AssessRegistrationStatus.Cancelled && r.Email != null)
            .Select(r => new { r.Name, Email = r.Email! }).ToListAsync(cancellationToken);
        // Cancelled registrants and those without an e-mail address were filtered out above, so an
        // event with no such registrants sends an empty batch.
        await SendAsync(regs.Select(r => EventCancelledMail(e, r.Email, r.Name, organisation, contact ?? string.Empty)).ToList(), cancellationToken);
        return Result<AssessEventDto>.Success(await ToDtoAsync(e, cancellationToken));
    }

    // ---- Recipients: who a lifecycle notice is owed to ---- //

    private async Task<List<(string Email, string Name)>> DoorCodeRecipientsAsync(AssessEvent e, CancellationToken ct)
    {
        List<(string Email, string Name)> list = new();
        // Comparison ignores case, so one address written two ways is listed once, under the name
        // added first.
        HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);
        void add(string? email, string name)
        {
            string? mail = email?.Trim();
            // Addresses are trimmed before validation and deduplication; blank, malformed or
            // repeated ones are dropped without error.
            if (string.IsNullOrEmpty(mail) || !EmailPattern.IsMatch(mail) || !seen.Add(mail)) { return; }
            list.Add((mail, name));
        }
        if (e.CreatedByUserId is Guid userId)
        {
            // The creator counts only while still a user of the event's own organization.
            var owner = await _db.AssessOrgUsers.AsNoTracking()
                .Where(u => u.Id == userId && u.OrganizationId == e.OrganizationId)
                .Select(u => new { u.Email, u.Name })
                .FirstOrDefaultAsync(ct);
            if (owner != null) { add(owner.Email, owner.Name); }
        }
        // The organization name serves as the display name for the contact address, so
        // e.Organization must be loaded.
        add(e.ContactEmail, e.Organization.Name);
        // For example, a deleted creator and no contact e-mail leave the list empty, so the
        // earliest user is tried.
        if (list.Count == 0)
        {
            var first = await _db.AssessOrgUsers.AsNoTracking()
                .Where(u => u.OrganizationId == e.OrganizationId)
                .OrderBy(u => u.CreatedAt)
                .Select(u => new { u.Email, u.Name })
                .FirstOrDefaultAsync(ct);
            if (first != null) { add(first.Email, first.Name); }
        }
        return list;
    }
}
