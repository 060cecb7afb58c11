namespace RalleTo.Domain.Entities;

/// <summary>
/// One entry in a school's activity feed, written with the actor's name copied in at the time.
/// </summary>
public class ActivityLog : BaseEntity
{
    public required Guid SchoolId { get; set; }
    /// <summary>Null for a system-generated entry (a data seeder).</summary>
    public Guid? ActorUserId { get; set; }
    public required string ActorName { get; set; }
    public required string Action { get; set; }
    public required string Summary { get; set; }
    /// <summary>
    /// When set, the entry is addressed to one user; null leaves it for the feed as a whole.
    /// </summary>
    public Guid? AudienceUserId { get; set; }
}
