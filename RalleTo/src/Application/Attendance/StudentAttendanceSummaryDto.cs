namespace RalleTo.Application.Attendance;

/// <summary>Aggregated attendance stats for one student over a term — used on the student profile.</summary>
public record StudentAttendanceSummaryDto
{
    public int DaysPresent { get; init; }
    public int DaysAbsent { get; init; }
    public int DaysExcused { get; init; }
    /// <summary>
    /// Null when the term's school-day count is not known, in which case a percentage has no base.
    /// </summary>
    public int? TotalSchoolDays { get; init; }
    /// <summary>
    /// Nullable to match TotalSchoolDays, for example 45 present of 50 days gives 90.
    /// </summary>
    public decimal? AttendancePercent { get; init; }
}
