namespace RalleTo.Domain.Entities;

public class TimetablePeriod : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid TimetablePeriodGroupId { get; set; }
    /// <summary>
    /// Every period must belong to exactly one group.
    /// </summary>
    public TimetablePeriodGroup TimetablePeriodGroup { get; set; } = null!;
    public required string Name { get; set; }
    /// <summary>
    /// These start and end times are stored without any check that start comes before end.
    /// </summary>
    public TimeOnly StartTime { get; set; }
    public TimeOnly EndTime { get; set; }
    /// <summary>
    /// Order sets the period's place within its group.
    /// </summary>
    public int Order { get; set; }
    /// <summary>When false, this period is shown but not selectable for scheduling (e.g., break, lunch, prep).</summary>
    public bool IsTeachingPeriod { get; set; } = true;
}
