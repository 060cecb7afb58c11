/*
 * One student's marks for one subject in one term, tied to the enrollment. It snapshots the
 * subject name and stores class work and exam marks, whose total comes from Recompute. Submit,
 * approve, return and close stamps hold its approval state.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class StudentAssessment : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid EnrollmentId { get; set; }
    public Enrollment Enrollment { get; set; } = null!;
    public Guid SubjectId { get; set; }
    public Subject Subject { get; set; } = null!;
    public string? SubjectNameSnapshot { get; set; }
    public Guid TermId { get; set; }
    public Term Term { get; set; } = null!;
    public decimal? ClassWork { get; set; }
    public decimal? Exam { get; set; }
    public decimal? TotalScore { get; set; }
    public DateTimeOffset? AssessedAt { get; set; }

    public ApprovalStatus Status { get; set; }
    public DateTimeOffset? SubmittedAt { get; set; }
    public string? SubmittedBy { get; set; }
    public DateTimeOffset? ApprovedAt { get; set; }
    public string? ApprovedBy { get; set; }
    public string? ReturnedReason { get; set; }
    public DateTimeOffset? ClosedAt { get; set; }
    public string? ClosedBy { get; set; }

    /// <summary>
    /// TotalScore is not updated when the marks change, so this must be called after setting
    /// ClassWork or Exam.
    /// </summary>
    public void Recompute()
    {
        // Null only when both marks are null; otherwise a missing mark counts as zero. For
        // example, ClassWork 30 and Exam null gives 30, and 30 with 55 gives 85.
        TotalScore = (ClassWork is null && Exam is null) ? null : (ClassWork ?? 0) + (Exam ?? 0);
    }
}
