using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// A public event that takes registrations — a career fair, a walk-in clinic, a talk. Separate from the exam tool's <c>AssessSitting</c> (a timed test you take once) on purpose: nothing about an exam applies to an event, and nothing about an event should be nudged into looking like one. Kept apart from <c>AssessBooking</c> too — a booking is dispatched against <c>Availability</c> and an offer's buffer, an event has neither, and folding the two together would mean threading a null through every calendar and Google-sync path.
/// </summary>
public class AssessEvent : BaseEntity
{
    /// <summary>
    /// Everything below is scoped by OrganizationId.
    /// </summary>
    public Guid OrganizationId { get; set; }
    public AssessOrganization Organization { get; set; } = default!;

    public string Title { get; set; } = string.Empty;

    /// <summary>Unique per organization among non-deleted events (filtered unique index) so a recreated event can reuse the slug.</summary>
    public string Slug { get; set; } = string.Empty;
    public string? Description { get; set; }
    /// <summary>
    /// Status controls whether the event is public and taking registrations.
    /// </summary>
    public AssessEventStatus Status { get; set; }
    public DateTimeOffset StartsAt { get; set; }
    /// <summary>
    /// Null leaves the end open; only StartsAt is required.
    /// </summary>
    public DateTimeOffset? EndsAt { get; set; }
    /// <summary>
    /// Online events use OnlineUrl; in-person ones use the venue fields.
    /// </summary>
    public bool IsOnline { get; set; }
    public string? VenueName { get; set; }
    public string? VenueAddress { get; set; }
    public string? OnlineUrl { get; set; }

    /// <summary>Shared across every ticket type (active + waitlist) — null is unlimited.</summary>
    public int? Capacity { get; set; }
    /// <summary>
    /// When true, a full event queues new registrations instead of turning them away.
    /// </summary>
    public bool WaitlistEnabled { get; set; }
    /// <summary>
    /// Null keeps registration open until the event closes by other means.
    /// </summary>
    public DateTimeOffset? RegistrationClosesAt { get; set; }

    /// <summary>Beyond the registrant themselves — 0 means no plus-ones at all.</summary>
    public int MaxGuestsPerRegistration { get; set; }

    /// <summary>
    /// Phone is asked for unless the organization turns it off.
    /// </summary>
    public bool RequirePhone { get; set; } = true;

    /// <summary>Shown on the event page and in the booking popup once registered.</summary>
    public string? ConfirmationMessage { get; set; }

    public string? ContactEmail { get; set; }
    public string? ContactPhone { get; set; }

    /// <summary>Unguessable URL segment for the door-check page — empty until the organization generates one.</summary>
    public string DoorToken { get; set; } = string.Empty;

    /// <summary>6-digit code shown on the door page alongside the counter — null until generated. Hashed, not stored plaintext (same posture as <c>AssessAccount.PasswordHash</c>): every verification already runs off the unguessable <see cref="DoorToken"/> in the URL, so the code only ever needs comparing, never reading back.</summary>
    public string? DoorCodeHash { get; set; }
    /// <summary>
    /// After this time the door code no longer verifies.
    /// </summary>
    public DateTimeOffset? DoorCodeExpiresAt { get; set; }

    /// <summary>Denormalized — mirrors the popup's <c>lib.widget_revision</c> pattern, so an unchanged poll skips the config query.</summary>
    public int Revision { get; set; }
    /// <summary>
    /// Soft delete; the slug index only counts rows with this null.
    /// </summary>
    public DateTimeOffset? DeletedAt { get; set; }
    /// <summary>
    /// Null when the creating user is not recorded.
    /// </summary>
    public Guid? CreatedByUserId { get; set; }
    public ICollection<AssessEventTicketType> TicketTypes { get; set; } = new List<AssessEventTicketType>();

    /// <summary>The custom intake questions the organization chooses to ask —
    /// beyond the always-collected name + email the registrant row starts
    /// with. Which of this event's registrants answer which of these is
    /// <see cref="AssessEventRegistrationAnswer"/>, keyed by both ids.</summary>
    public ICollection<AssessEventField> Fields { get; set; } = new List<AssessEventField>();
    public ICollection<AssessEventRegistration> Registrations { get; set; } = new List<AssessEventRegistration>();
}
