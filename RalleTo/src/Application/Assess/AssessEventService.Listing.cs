/*
 * Builds the organiser's event list with registration counts, copies an event, and gives door
 * staff a summary reached by a door token. ListAsync loads the organisation's events that are not
 * deleted, newest start first, and works out whether another event may be created. It then loads
 * the registrations for all those events in one query, and RowOf counts each event's share of that
 * list through CountsOf. DuplicateAsync turns a stored event into a save request and passes it to
 * CreateAsync, so a copy goes the same way as a new event. DoorInfoAsync counts the registrations
 * of the event that matches the token.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// <summary>
/// Events. Manage-time work is org-scoped.
/// </summary>
public partial class AssessEventService : IAssessEventService
{
    public async Task<AssessEventListDto> ListAsync(Guid organizationId, CancellationToken cancellationToken)
    {
        var list = await _db.AssessEvents.AsNoTracking()
            .Where(e => e.OrganizationId == organizationId && e.DeletedAt == null)
            .OrderByDescending(e => e.StartsAt)
            .ToListAsync(cancellationToken);

        AssessEntitlements entitlements = await AssessEntitlements.ForAsync(_db, organizationId, cancellationToken);
        // This is worked out before the empty-list return, so an organisation with no events still
        // learns whether it may create one; null means creation is allowed.
        string? cannotCreate = CreateProblem(entitlements, list.Count);

        // With no events there is nothing to count or link, so the registration query and slug
        // lookup are skipped and Items keeps its default.
        if (list.Count == 0)
        {
            return new AssessEventListDto
            {
                Enabled = entitlements.Events,
                MaxEvents = entitlements.MaxEvents,
                MaxRegistrationsPerEvent = entitlements.MaxRegistrationsPerEvent,
                CanCreate = cannotCreate == null,
                CannotCreateReason = cannotCreate,
            };
        }

        // One query for every event's registrations, then counted in memory — never a
        // "COUNT inside the select" correlated subquery, and never one query per row.
        var ids = list.Select(e => e.Id).ToList();

        var registrations = await _db.AssessEventRegistrations.AsNoTracking()
            .Where(r => ids.Contains(r.EventId))
            .Select(r => new RegLite(r.EventId, r.TicketTypeId, r.Status, r.Guests, r.AdmittedCount))
            .ToListAsync(cancellationToken);

        // The slug is read once and shared by every row's public link.
        string slug = await OrganisationSlugAsync(organizationId, cancellationToken);
        // One timestamp for the whole list, so every row's status is judged against the same
        // moment.
        var now = DateTimeOffset.UtcNow;

        return new AssessEventListDto
        {
            Enabled = entitlements.Events,
            MaxEvents = entitlements.MaxEvents,
            MaxRegistrationsPerEvent = entitlements.MaxRegistrationsPerEvent,
            CanCreate = cannotCreate == null,
            CannotCreateReason = cannotCreate,
            Items = list.Select(e => RowOf(e, slug, registrations, now)).ToList(),
        };
    }

    /// <summary>One event as the organiser's list shows it, counted from the registrations loaded for the list.</summary>
    private AssessEventRowDto RowOf(AssessEvent e, string organisationSlug, IReadOnlyList<RegLite> registrations, DateTimeOffset now)
    {
        // Each row scans the whole shared registration list, so the work grows with events times
        // registrations; Going feeds the status calculation.
        var counts = CountsOf(registrations.Where(r => r.EventId == e.Id));
        return new AssessEventRowDto
        {
            Id = e.Id,
            Title = e.Title,
            Slug = e.Slug,
            Status = EffectiveStatus(e, counts.Going, now),
            StartsAt = e.StartsAt,
            EndsAt = e.EndsAt,
            IsOnline = e.IsOnline,
            VenueName = e.VenueName,
            Capacity = e.Capacity,
            Counts = counts,
            Link = PublicLink(organisationSlug, e.Slug),
        };
    }

    /// <summary>Copies an event to a new one a week later.</summary>
    public async Task<Result<AssessEventDto>> DuplicateAsync(Guid organizationId, Guid userId, Guid id, CancellationToken cancellationToken)
    {
        AssessEvent? source = await LoadAsync(organizationId, id, false, cancellationToken);
        // A null from LoadAsync ends the copy with this failure before any request is built.
        if (source == null) return Result<AssessEventDto>.Failure("Event not found.");

        // The copy starts a week after whichever is later, now or the source's start. A past event
        // gets now plus 7 days, and a future one gets its own start plus 7 days. The end keeps the
        // source's length, so a 3-hour event still ends 3 hours after its new start. Titles over
        // 190 characters are copied without the suffix. Ticket types and fields keep their
        // SortOrder order, but their ids are not copied.
        TimeSpan shift = TimeSpan.FromDays(7);
        var request = new SaveAssessEventRequest
        {
            Title = source.Title.Length > 190 ? source.Title : $"{source.Title} (copy)",
            Description = source.Description,
            StartsAt = (source.StartsAt < DateTimeOffset.UtcNow ? DateTimeOffset.UtcNow : source.StartsAt) + shift,
            EndsAt = source.EndsAt is { } end ? (source.StartsAt < DateTimeOffset.UtcNow ? DateTimeOffset.UtcNow : source.StartsAt) + (end - source.StartsAt) + shift : null,
            IsOnline = source.IsOnline,
            VenueName = source.VenueName,
            VenueAddress = source.VenueAddress,
            OnlineUrl = source.OnlineUrl,
            Capacity = source.Capacity,
            WaitlistEnabled = source.WaitlistEnabled,
            MaxGuestsPerRegistration = source.MaxGuestsPerRegistration,
            RequirePhone = source.RequirePhone,
            ConfirmationMessage = source.ConfirmationMessage,
            ContactEmail = source.ContactEmail,
            ContactPhone = source.ContactPhone,
            TicketTypes = source.TicketTypes.OrderBy(t => t.SortOrder).Select(t => new AssessEventTicketTypeDto
            {
                Name = t.Name,
                Description = t.Description,
                PriceMinor = t.PriceMinor,
                Quantity = t.Quantity,
            }).ToList(),
            Fields = source.Fields.OrderBy(f => f.SortOrder).Select(f => new AssessEventFieldDto
            {
                Label = f.Label,
                Type = f.Type.ToString(),
                Options = f.Options,
                IsRequired = f.IsRequired,
                HelpText = f.HelpText,
            }).ToList(),
        };

        // The outcome of CreateAsync is returned as it is, so any failure it reports reaches the
        // caller unchanged.
        return await CreateAsync(organizationId, userId, request, cancellationToken);
    }

    public async Task<SitOutcome<DoorEventDto>> DoorInfoAsync(string doorToken, CancellationToken cancellationToken = default)
    {
        var model = await FindByDoorAsync(doorToken, cancellationToken);
        // An unknown or outdated token gives a 404 with text meant for door staff.
        if (model == null)
            return SitOutcome<DoorEventDto>.Fail(404, "This door link is not valid. Ask the organiser for the current one.");

        // This uses the same RegLite shape as the list, so CountsOf counts door and list figures
        // the same way.
        var registrations = await _db.AssessEventRegistrations.AsNoTracking()
            .Where(r => r.EventId == model.Id)
            .Select(r => new RegLite(r.EventId, r.TicketTypeId, r.Status, r.Guests, r.AdmittedCount))
            .ToListAsync(cancellationToken);

        // Online events show "Online" instead of a venue name, and Cancelled is true only for the
        // Cancelled status.
        return SitOutcome<DoorEventDto>.Success(new DoorEventDto
        {
            Title = model.Title,
            OrganisationName = model.Organization.Name,
            StartsAt = model.StartsAt,
            VenueName = model.IsOnline ? "Online" : model.VenueName,
            Cancelled = model.Status == AssessEventStatus.Cancelled,
            Counts = CountsOf(registrations),
        });
    }
}
