namespace RalleTo.Domain.Enums;

/// <summary>
/// Values are explicit integers; the numeric value is what gets stored or serialized, so never
/// renumber an existing member.
/// </summary>
public enum StatusComponentStatus
{
    /// <summary>Fully operational.</summary>
    Operational = 0,

    /// <summary>Slower response times, requests may timeout.</summary>
    DegradedPerformance = 1,

    /// <summary>Some features failing or significantly impacted.</summary>
    PartialOutage = 2,

    /// <summary>Service unreachable or completely non-functional.</summary>
    MajorOutage = 3,

    /// <summary>Scheduled planned maintenance.</summary>
    Maintenance = 4
}
