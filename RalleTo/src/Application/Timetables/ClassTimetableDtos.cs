/*
 * Records for a class subject's assigned teacher and weekly lesson count, plus request bodies that
 * change each.
 */
namespace RalleTo.Application.Timetables;

public record ClassSubjectTeacherDto
{
    public Guid ClassSubjectId { get; init; }
    public Guid SubjectId { get; init; }
    public string SubjectName { get; init; } = string.Empty;
    public Guid? TeacherId { get; init; }
    public string? TeacherName { get; init; }
    public int WeeklyFrequency { get; init; }
}

public record SetClassSubjectTeacherRequest
{
    public Guid? TeacherId { get; init; }
}

public record SetClassSubjectWeeklyFrequencyRequest
{
    /// <summary>
    /// Defaults to one when a request omits the value.
    /// </summary>
    public int WeeklyFrequency { get; init; } = 1;
}
