namespace RalleTo.Domain.Entities;

public class AssessAnswer : BaseEntity
{
    /// <summary>
    /// One answer per question in an attempt.
    /// </summary>
    public Guid AttemptId { get; set; }
    public AssessAttempt Attempt { get; set; } = default!;
    public Guid QuestionId { get; set; }
    public AssessQuestion Question { get; set; } = default!;

    /// <summary>Choice index — answer the candidate SAW, phrasing included: objective
    /// questions are shuffled per attempt and audit answers are rephrased, so the saved
    /// index refers to the displayed options, never the bank's stored order.</summary>
    public int? SelectedOptionIndex { get; set; }

    public string? Text { get; set; }
    /// <summary>
    /// Null for answers that are not auto-marked, and for objective answers not yet scored.
    /// </summary>
    public bool? IsCorrect { get; set; }

    /// <summary>Marks the teacher awarded on an open-ended / file answer — null until
    /// they've been marked, which is also what holds the attempt's score pending.</summary>
    public decimal? AwardedMarks { get; set; }

    /// <summary>True for an open-ended or file answer awaiting a teacher's mark.</summary>
    public bool NeedsMarking { get; set; }

    /// <summary>
    /// Feedback, marker and mark time are set only once a teacher marks the answer.
    /// </summary>
    public string? Feedback { get; set; }
    public Guid? MarkedByUserId { get; set; }
    public DateTimeOffset? MarkedAt { get; set; }
}
