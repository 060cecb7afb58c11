using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// A check-in recorded at an event against one of its registrations — who was let in, how
/// many people that covered, and who recorded it.
/// </summary>
public class AssessEventCheckIn : BaseEntity
{
    /// <summary>
    /// The event this check-in was taken at; the registration it was made against belongs to an
    /// event too.
    /// </summary>
    public Guid EventId { get; set; }

    /// <summary>The registration this check-in was made against.</summary>
    public Guid RegistrationId { get; set; }

    public AssessEventRegistration? Registration { get; set; }

    /// <summary>
    /// Whether this row lets people in or records something else is told by its kind, not by Count
    /// alone.
    /// </summary>
    public AssessCheckInKind Kind { get; set; }

    /// <summary>
    /// How many people this one check-in covers, so the occupancy count is in people rather
    /// than parties.
    /// </summary>
    public int Count { get; set; }

    /// <summary>Where the check-in was taken, e.g. "Door".</summary>
    public string Via { get; set; } = "Door";
    /// <summary>
    /// Null when no signed-in user recorded it; ByName still names who did.
    /// </summary>
    public Guid? ByUserId { get; set; }

    /// <summary>Who recorded it.</summary>
    public string ByName { get; set; } = string.Empty;
}
