/*
 * Identifies one subject's assessments for a class, term and academic year.
 */
namespace RalleTo.Application.Assessments;

public record AssessmentContext
{
    public Guid AcademicYearId { get; init; }
    public Guid ClassRoomId { get; init; }
    public Guid SubjectId { get; init; }
    public Guid TermId { get; init; }
}
