using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class VisitorLogEntry : BaseEntity
{
    public Guid SchoolId { get; set; }

    /// <summary>
    /// The entry type is set separately from the free-text purpose.
    /// </summary>
    public VisitorEntryType EntryType { get; set; }

    /// <summary>
    /// Only the visitor's name and the agent who checked them in are required at creation.
    /// </summary>
    public required string VisitorName { get; set; }
    public string? VisitorPhone { get; set; }

    /// <summary>Free-text purpose of the visit, e.g. "Parent meeting", "Delivery", "Bus pickup".</summary>
    public string? Purpose { get; set; }

    /// <summary>Optional captured visitor photo (path or CDN URL).</summary>
    public string? PhotoUrl { get; set; }

    /// <summary>Security agent who logged the entry — a free-text name, not a platform user.</summary>
    public required string CheckedInBy { get; set; }

    /// <summary>
    /// The default is the UTC time the object is created, so a row loaded from the database keeps
    /// its stored value.
    /// </summary>
    public DateTimeOffset CheckedInAt { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// When the visitor left. Null means still checked-in — an open entry.
    /// </summary>
    public DateTimeOffset? CheckedOutAt { get; set; }

    // ── Tying to a child — all optional ─────────────────────────────────────

    public Guid? StudentId { get; set; }
    /// <summary>
    /// A visit may carry a student, an authorized pickup contact, both, or neither.
    /// </summary>
    public Student? Student { get; set; }

    /// <summary>Set when a pickup turns out to be an authorized pickup contact.</summary>
    public Guid? AuthorizedPickupPersonId { get; set; }
    public AuthorizedPickupPerson? AuthorizedPickupPerson { get; set; }
}
