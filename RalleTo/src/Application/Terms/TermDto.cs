/*
 * Read model of a term in an academic year, with its order, its active flag and its attendance
 * settings; TotalSchoolDays may be absent.
 */
namespace RalleTo.Application.Terms;

public record TermDto
{
    public Guid Id { get; init; }
    public Guid AcademicYearId { get; init; }
    public string Name { get; init; } = string.Empty;
    public int Order { get; init; }
    public bool IsActive { get; init; }
    public int? TotalSchoolDays { get; init; }
    public bool UseRemarksForAttendance { get; init; }
}
