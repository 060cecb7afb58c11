namespace RalleTo.Application.ParentApp;

/// <summary>
/// One day's attendance for one child.
/// </summary>
public record ParentAttendanceDayDto
{
    public DateOnly Date { get; init; }
    public string? Status { get; init; }
    public string? Note { get; init; }
    /// <summary>
    /// Lets a day with no attendance entry be told apart from one whose Status is null.
    /// </summary>
    public bool IsRecorded { get; init; }
}
