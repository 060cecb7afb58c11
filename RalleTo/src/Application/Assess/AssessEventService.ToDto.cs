/*
 * Builds the read model for one Assess event. It loads a light projection of the event's
 * registrations once, and that list feeds the counts, the HasRegistrations flag and each ticket
 * type's remaining places. The organisation slug and door token become the public and door links.
 * Entitlements for the organisation supply the registration limit. Ticket types and fields come
 * from the entity as passed, not from a query here.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// The business logic behind Assess events.
public partial class AssessEventService : IAssessEventService
{
    public async Task<AssessEventDto> ToDtoAsync(AssessEvent e, CancellationToken ct = default)
    {
        // A single untracked query serves every later use of registrations, so the counts and the
        // per-ticket figures come from the same snapshot.
        var regs = await _db.AssessEventRegistrations.AsNoTracking()
            .Where(r => r.EventId == e.Id)
            .Select(r => new RegLite(r.EventId, r.TicketTypeId, r.Status, r.Guests, r.AdmittedCount))
            .ToListAsync(ct);
        var counts = CountsOf(regs);

        var orgSlug = await OrganisationSlugAsync(e.OrganizationId, ct);
        var link = PublicLink(orgSlug, e.Slug);
        var doorLink = DoorLink(e.DoorToken);

        // StoredStatus is the persisted enum text. Status is derived from the going count and the
        // current UTC time, so the two can differ.
        var dto = new AssessEventDto
        {
            Id = e.Id,
            Slug = e.Slug,
            StoredStatus = e.Status.ToString(),
            Status = EffectiveStatus(e, counts.Going, DateTimeOffset.UtcNow),
            Link = link,
            DoorLink = doorLink,
            Counts = counts,
            HasRegistrations = regs.Count > 0
        };

        // The limit comes from the organisation's entitlements, not from the event itself.
        var entitlements = await AssessEntitlements.ForAsync(_db, e.OrganizationId, ct);

        dto.RegistrationLimit = entitlements.MaxRegistrationsPerEvent;
        dto.Title = e.Title; dto.Description = e.Description;
        dto.StartsAt = e.StartsAt; dto.EndsAt = e.EndsAt;
        dto.IsOnline = e.IsOnline; dto.VenueName = e.VenueName; dto.VenueAddress = e.VenueAddress; dto.OnlineUrl = e.OnlineUrl;
        dto.Capacity = e.Capacity; dto.WaitlistEnabled = e.WaitlistEnabled; dto.RegistrationClosesAt = e.RegistrationClosesAt;
        dto.MaxGuestsPerRegistration = e.MaxGuestsPerRegistration; dto.RequirePhone = e.RequirePhone;
        dto.ConfirmationMessage = e.ConfirmationMessage; dto.ContactEmail = e.ContactEmail; dto.ContactPhone = e.ContactPhone;
        // Both lists are ordered by SortOrder, so the visitor sees the order the organiser set.
        dto.TicketTypes = e.TicketTypes.OrderBy(t => t.SortOrder).Select(t => new AssessEventTicketTypeDto { Id = t.Id, Name = t.Name, Description = t.Description, PriceMinor = t.PriceMinor, Quantity = t.Quantity }).ToList();
        dto.Fields = e.Fields.OrderBy(f => f.SortOrder).Select(f => new AssessEventFieldDto { Label = f.Label, Type = f.Type.ToString(), Options = f.Options, IsRequired = f.IsRequired, HelpText = f.HelpText }).ToList();
        // The same ticket types, trimmed to what a visitor needs: name, price and "left".
        dto.TicketInfo = e.TicketTypes.OrderBy(t => t.SortOrder)
            .Select(t =>
            {
                // The places taken on this ticket type, counted as PlacesByTypeAsync counts them: each
                // going or payment-pending registration with its guests.
                var taken = regs.Where(r => r.TicketTypeId == t.Id && (r.Status == AssessRegistrationStatus.Going || r.Status == AssessRegistrationStatus.PendingPayment)).Sum(r => 1 + r.Guests);
                // Price 1250 formats as "12.50", and zero or less shows "Free". With Quantity 10
                // and 12 taken, Left is 0 and Available is false. With no Quantity, Left is null
                // and Available is true.
                return new AssessEventTicketTypeInfoDto
                {
                    Name = t.Name,
                    Description = t.Description,
                    Price = t.PriceMinor <= 0 ? "Free" : $"{t.PriceMinor / 100m:0.00}",
                    Left = t.Quantity == null ? null : Math.Max(0, t.Quantity.Value - taken),
                    Available = t.Quantity == null || taken < t.Quantity.Value,
                };
            }).ToList();
        return dto;
    }
}
