/*
 * One roster row joining a student's enrollment and identity with their assessment scores, status
 * and lock flags.
 */
namespace RalleTo.Application.Assessments;

public record RosterStudentDto
{
    public Guid EnrollmentId { get; init; }
    public Guid StudentId { get; init; }
    public string AdmissionNumber { get; init; } = string.Empty;
    public string FullName { get; init; } = string.Empty;
    public string ImageUrl { get; init; }
    /// <summary>
    /// Nullable like the score fields, so a row can carry a student with no assessment values.
    /// </summary>
    public Guid? AssessmentId { get; init; }
    public decimal? ClassWork { get; init; }
    public decimal? Exam { get; init; }
    public decimal? TotalScore { get; init; }
    public string Status { get; init; } = string.Empty;
    public bool IsLocked { get; init; }
    public bool IsClosed { get; init; }
    public DateTimeOffset? AssessedAt { get; init; }
    public string? ReturnedReason { get; init; }
}
