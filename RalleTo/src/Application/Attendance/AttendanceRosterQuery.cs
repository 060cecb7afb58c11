using RalleTo.Application.Common;

namespace RalleTo.Application.Attendance;

/// <summary>
/// Query: student attendance roster — all enrolled students for the current department/class/term,
/// with their attendance mark for the given date and class session.
/// </summary>
public record AttendanceRosterQuery : AttendanceContext
{
    /// <summary>
    /// Defaults to the first page of 25 when the caller sets neither value; no range check is made
    /// here.
    /// </summary>
    public int Page { get; init; } = 1;
    public int PageSize { get; init; } = 25;
    /// <summary>
    /// Null leaves the roster unfiltered.
    /// </summary>
    public string? Search { get; init; }
}

/// <summary>
/// One enrolled student on the roster, with any mark already recorded for the session.
/// </summary>
public record RosterAttendanceDto
{
    public Guid EnrollmentId { get; init; }
    public Guid StudentId { get; init; }
    public string AdmissionNumber { get; init; } = string.Empty;
    public string FullName { get; init; } = string.Empty;
    public string? ImageUrl { get; init; }

    /// <summary>Existing attendance mark for this class session (null = not yet marked).</summary>
    public Guid? AttendanceId { get; init; }
    public string? Status { get; init; }
    public string? Note { get; init; }
    /// <summary>
    /// Carried with the mark so a client can tell whether the existing entry may still be changed.
    /// </summary>
    public bool IsLocked { get; init; }
}

public record AttendanceRosterResult
{
    public PagedResult<RosterAttendanceDto> Students { get; init; } = new();
    /// <summary>
    /// Counts across the whole roster, not only the current page, so progress stays the same while
    /// paging.
    /// </summary>
    public int MarkedCount { get; init; }
    public int TotalStudents { get; init; }
    /// <summary>True when the day's attendance has been submitted.</summary>
    public bool IsDaySubmitted { get; init; }
    public DateTimeOffset? SubmittedAt { get; init; }
    public string? SubmittedBy { get; init; }
}
