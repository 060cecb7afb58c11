/*
 * Timetable shapes: named groups of periods, the periods within a group with their start and end
 * times and order, and one entry of a personal weekly schedule that names a class, a subject and
 * an optional room.
 */
namespace RalleTo.Application.Timetables;

public record TimetablePeriodGroupDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public int ClassRoomCount { get; init; }
}

public record SaveTimetablePeriodGroupRequest
{
    public string Name { get; init; } = string.Empty;
}

public record TimetablePeriodDto
{
    public Guid Id { get; init; }
    public Guid TimetablePeriodGroupId { get; init; }
    public string Name { get; init; } = string.Empty;
    public TimeOnly StartTime { get; init; }
    public TimeOnly EndTime { get; init; }
    public int Order { get; init; }
    public bool IsTeachingPeriod { get; init; }
}

public record SaveTimetablePeriodRequest
{
    public string Name { get; init; } = string.Empty;
    public TimeOnly StartTime { get; init; }
    public TimeOnly EndTime { get; init; }
    public int Order { get; init; }
    /// <summary>
    /// New periods count as teaching periods unless the request sets this to false.
    /// </summary>
    public bool IsTeachingPeriod { get; init; } = true;
}

public record MyScheduleEntryDto
{
    /// <summary>
    /// DayOfWeek is a plain int here, not the System.DayOfWeek enum.
    /// </summary>
    public int DayOfWeek { get; init; }
    public string PeriodName { get; init; } = string.Empty;
    public TimeOnly StartTime { get; init; }
    public TimeOnly EndTime { get; init; }
    public Guid ClassRoomId { get; init; }
    public string ClassName { get; init; } = string.Empty;
    public string SubjectName { get; init; } = string.Empty;
    public string? RoomLabel { get; init; }
}
