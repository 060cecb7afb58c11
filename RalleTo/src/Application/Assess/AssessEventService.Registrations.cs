/*
 * Lists an event's registrations for its organisation and builds a guest's PDF ticket for email.
 * RegistrationsAsync checks ownership first, then loads the non-cancelled registrations once and
 * derives both the rows and the counts from that list. TicketPdfAsync looks up the organisation's
 * logo and colour, applies its entitlements, and returns a single attachment or null.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public partial class AssessEventService : IAssessEventService
{
    /// <summary>Per-ticket-type confirmed headcount (Going + PendingPayment), keyed by tier.</summary>
    public async Task<Dictionary<Guid, int>> PlacesByTypeAsync(Guid eventId, CancellationToken ct) =>
        (await _db.AssessEventRegistrations.Where(r => r.EventId == eventId && (r.Status == AssessRegistrationStatus.Going || r.Status == AssessRegistrationStatus.PendingPayment)).Select(r => new { r.TicketTypeId, r.Guests }).ToListAsync(ct))
            .GroupBy(r => r.TicketTypeId)
            .ToDictionary(g => g.Key, g => g.Sum(r => 1 + r.Guests));

    public async Task<Result<AssessRegistrationsDto>> RegistrationsAsync(Guid organizationId, Guid id, CancellationToken cancellationToken = default)
    {
        // An event owned by another organisation gives the same failure as a missing one.
        if (!await OwnsAsync(organizationId, id, cancellationToken)) return Result<AssessRegistrationsDto>.Failure("Event not found.");
        // Ticket type and answers are loaded eagerly for the row conversion; results are sorted by
        // name and capped at 10000.
        var regs = await _db.AssessEventRegistrations.AsNoTracking()
            .Include(r => r.TicketType).Include(r => r.Answers)
            .Where(r => r.EventId == id && r.Status != AssessRegistrationStatus.Cancelled)
            .OrderBy(r => r.Name).Take(10000)
            .ToListAsync(cancellationToken);
        var dto = new AssessRegistrationsDto { Items = await ToRowsAsync(regs, cancellationToken) };
        // Counts are built from the same loaded list, so they agree with the rows returned.
        dto.Counts = CountsOf(regs.Select(r => new RegLite(r.EventId, r.TicketTypeId, r.Status, r.Guests, r.AdmittedCount)));
        return Result<AssessRegistrationsDto>.Success(dto);
    }

    /// <summary>The PDF ticket for a guest, branded with the organisation's
    /// logo and colour from AssessOrganizations.</summary>
    async Task<IReadOnlyList<EvvoRix.Email.EmailAttachment>?> TicketPdfAsync(
        AssessEvent e, AssessEventRegistration reg, string orgName, CancellationToken ct)
    {
        // Without a ticket code there is nothing to print, and the caller gets null, the same as
        // on a failure.
        if (string.IsNullOrWhiteSpace(reg.TicketCode)) return null;
        try
        {
            // Organisation branding. Colour needs BrandColor + an entitlement.
            var branding = await _db.AssessOrganizations.AsNoTracking()
                .Where(o => o.Id == e.OrganizationId)
                .Select(o => new { o.LogoUrl, o.BrandColor })
                .FirstOrDefaultAsync(ct);
            var gate = await AssessEntitlements.ForAsync(_db, e.OrganizationId, ct);

            // Logo bytes, only when the organisation is entitled to a logo.
            byte[]? logo = null;
            // The logo is downloaded only when a file store is configured, the organisation exists
            // and has a logo URL, and its entitlement allows a logo.
            if (_files != null && branding is not null && !string.IsNullOrWhiteSpace(branding.LogoUrl) && gate.Logo)
            {
                logo = await _files.DownloadAsync(branding.LogoUrl!, ct);
            }

            // A blank name prints as "Guest", and the accent colour is used only when a brand
            // colour is set and the custom colour entitlement is held.
            var pdf = EvvoRix.Reports.AssessTicketPdfBuilder.Build(new EvvoRix.Reports.AssessTicketModel
            {
                OrganisationName = orgName, EventTitle = e.Title,
                GuestName = string.IsNullOrWhiteSpace(reg.Name) ? "Guest" : reg.Name,
                When = When(e), Where = Where(e),
                Code = reg.TicketCode!, Places = reg.Places, Logo = logo,
                AccentColor = !string.IsNullOrEmpty(branding?.BrandColor) && gate.CustomColour ? branding!.BrandColor : null,
            });
            return new[] { new EvvoRix.Email.EmailAttachment("ticket.pdf", "application/pdf", pdf) };
        }
        catch { return null; } // never block the ticket email on PDF failure
    }
}
