/*
 * Records that carry assessment data: a save request with class-work and exam scores per
 * enrollment, a batch action on assessments by ID with an optional reason, a per-assessment view
 * with status and workflow stamps, and a roster result pairing a page of students with counts and
 * maximum scores.
 */
namespace RalleTo.Application.Assessments;

using Common;

public record SaveScoresRequest : AssessmentContext
{
    /// <summary>
    /// Defaults to an empty list, so a request with no entries binds to an empty collection rather
    /// than null.
    /// </summary>
    public List<ScoreEntry> Entries { get; init; } = [];
}

public record ScoreEntry
{
    public Guid EnrollmentId { get; init; }
    /// <summary>
    /// Both scores are nullable, so an entry can set one score and leave the other empty.
    /// </summary>
    public decimal? ClassWork { get; init; }
    public decimal? Exam { get; init; }
}

public record AssessmentActionRequest
{
    /// <summary>
    /// Also defaults to empty, so a request without IDs yields an empty list.
    /// </summary>
    public List<Guid> AssessmentIds { get; init; } = [];
    public string? Reason { get; init; }
}

public record StudentAssessmentDto
{
    public Guid Id { get; init; }
    public Guid EnrollmentId { get; init; }
    public Guid StudentId { get; init; }
    public Guid SubjectId { get; init; }
    public Guid TermId { get; init; }
    public decimal? ClassWork { get; init; }
    public decimal? Exam { get; init; }
    public decimal? TotalScore { get; init; }
    public string Status { get; init; } = string.Empty;
    public DateTimeOffset? AssessedAt { get; init; }
    public DateTimeOffset? SubmittedAt { get; init; }
    public string? SubmittedBy { get; init; }
    public DateTimeOffset? ApprovedAt { get; init; }
    public string? ApprovedBy { get; init; }
    public string? ReturnedReason { get; init; }
    public DateTimeOffset? ClosedAt { get; init; }
    public string? ClosedBy { get; init; }
}

public record AssessmentRosterResult
{
    /// <summary>
    /// Initialized to a new page, so the property is not null when unset.
    /// </summary>
    public PagedResult<RosterStudentDto> Students { get; init; } = new();
    public int AssessedCount { get; init; }
    public int TotalStudents { get; init; }
    public decimal ClassWorkMax { get; init; }
    public decimal ExamMax { get; init; }
}
