namespace RalleTo.Application.Attendance;

/// <summary>
/// Command: mark or update attendance for one or more students for a class session.
/// Supports bulk marking — pass all students in a class at once.
/// </summary>
public record MarkAttendanceRequest : AttendanceContext
{
    /// <summary>
    /// Empty by default, so a request that names no students carries no marks.
    /// </summary>
    public List<AttendanceEntry> Entries { get; init; } = new();
}

public record AttendanceEntry
{
    public Guid EnrollmentId { get; init; }
    /// <summary>
    /// Free text here; an empty string is the default when the caller sends no status.
    /// </summary>
    public string Status { get; init; } = string.Empty;
    public string? Note { get; init; }
}
