/*
 * Shapes for timetable slots: a display row joining period times, subject, teacher, room and
 * conflict details, and a bare placement giving only day, period, class subject and room.
 */
namespace RalleTo.Application.Timetables;

public record TimetableSlotDto
{
    public Guid Id { get; init; }
    /// <summary>
    /// Day is a plain integer here rather than the System.DayOfWeek enum.
    /// </summary>
    public int DayOfWeek { get; init; }
    public Guid TimetablePeriodId { get; init; }
    public string PeriodName { get; init; } = string.Empty;
    public TimeOnly PeriodStartTime { get; init; }
    public TimeOnly PeriodEndTime { get; init; }
    public Guid ClassSubjectId { get; init; }
    public string SubjectName { get; init; } = string.Empty;
    public string? TeacherName { get; init; }
    public string? RoomLabel { get; init; }
    public bool IsGenerated { get; init; }
    public bool IsCopied { get; init; }
    public bool HasConflict { get; init; }
    /// <summary>
    /// Nullable text alongside HasConflict, so it can be absent.
    /// </summary>
    public string? ConflictMessage { get; init; }
}

public record TimetableSlotPlacement
{
    public int DayOfWeek { get; init; }
    public Guid TimetablePeriodId { get; init; }
    public Guid ClassSubjectId { get; init; }
    public string? RoomLabel { get; init; }
}
