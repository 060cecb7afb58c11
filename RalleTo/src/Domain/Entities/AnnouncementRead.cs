namespace RalleTo.Domain.Entities;

/// <summary>Tracks which parent has read which announcement.</summary>
public class AnnouncementRead : BaseEntity
{
    /// <summary>
    /// One row per parent and announcement; nothing here stops a second read row for the same pair.
    /// </summary>
    public Guid ParentId { get; set; }
    public Guid AnnouncementId { get; set; }
    public DateTimeOffset ReadAt { get; set; } = DateTimeOffset.UtcNow;
}
