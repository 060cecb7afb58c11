/*
 * Value record grouping academic year, classroom and term ids with a date; two instances are equal
 * when all four match.
 */
namespace RalleTo.Application.Attendance;

public record AttendanceContext
{
    public Guid AcademicYearId { get; init; }
    public Guid ClassRoomId { get; init; }
    public Guid TermId { get; init; }
    public DateOnly Date { get; init; }
}
