/*
 * Request body choosing a period group; the id must be set.
 */
namespace RalleTo.Application.Timetables;

public record SetClassPeriodGroupRequest
{
    public required Guid TimetablePeriodGroupId { get; init; }
}
