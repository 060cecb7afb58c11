namespace RalleTo.Domain.Entities;

/// <summary>
/// Time the organization is unavailable for a reason of its own — a meeting, a training, a class it is delivering itself. Seeded from the consultancy's existing Google Calendar through the same provider interface a booking uses.
/// </summary>
public class AssessBookingBlock : BaseEntity
{
    /// <summary>
    /// Bookable slots must not overlap any block for the same organization.
    /// </summary>
    public Guid OrganizationId { get; set; }
    /// <summary>
    /// StartsAt and EndsAt bound the unavailable span.
    /// </summary>
    public DateTimeOffset StartsAt { get; set; }
    public DateTimeOffset EndsAt { get; set; }
    public string? Reason { get; set; }
}
