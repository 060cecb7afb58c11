/*
 * Carries a term's new attendance settings; TotalSchoolDays may be null.
 */
namespace RalleTo.Application.Terms;

public record UpdateTermAttendanceSettingsRequest
{
    public int? TotalSchoolDays { get; init; }
    public bool UseRemarksForAttendance { get; init; }
}
