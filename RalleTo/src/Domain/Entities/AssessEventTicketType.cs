namespace RalleTo.Domain.Entities;

/// <summary>
/// One categorized ticket of an <c>AssessEvent</c> — e.g. a "General" free ticket next to a "VIP" paid one. Capacity is shared across every type of the same event (active + waitlist both) rather than per-type, so this alone can't answer "is there room" — <c>EventRegistrationService</c> sums across the whole event's ticket types for that.
/// </summary>
public class AssessEventTicketType : BaseEntity
{
    /// <summary>
    /// Belongs to one event and shares its overall capacity.
    /// </summary>
    public Guid EventId { get; set; }
    public AssessEvent Event { get; set; } = default!;
    /// <summary>
    /// Name is what the registrant picks from.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }

    /// <summary>0 is a free ticket (still passes through <c>EventRegistrationService</c>, which just skips the hold) — any positive value is a paid one, authored and collected offline.</summary>
    public long PriceMinor { get; set; }

    /// <summary>null is unlimited.</summary>
    public int? Quantity { get; set; }
    /// <summary>
    /// Order the ticket types are listed in.
    /// </summary>
    public int SortOrder { get; set; }
}
