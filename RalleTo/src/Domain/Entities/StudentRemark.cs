/*
 * Per-term remarks for one enrollment: conduct, interest, attitude, teacher's remarks and days
 * present. It has the same submit, approve, return and close fields as StudentAssessment.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class StudentRemark : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid EnrollmentId { get; set; }
    public Enrollment Enrollment { get; set; } = null!;
    public Guid TermId { get; set; }
    public Term Term { get; set; } = null!;
    public string? Conduct { get; set; }
    public string? Interest { get; set; }
    public string? Attitude { get; set; }
    public string? TeachersRemarks { get; set; }
    /// <summary>
    /// Nullable, so an unrecorded attendance count stays distinct from zero days.
    /// </summary>
    public int? DaysPresent { get; set; }

    public ApprovalStatus Status { get; set; }
    public DateTimeOffset? SubmittedAt { get; set; }
    public string? SubmittedBy { get; set; }
    public DateTimeOffset? ApprovedAt { get; set; }
    public string? ApprovedBy { get; set; }
    public string? ReturnedReason { get; set; }
    public DateTimeOffset? ClosedAt { get; set; }
    public string? ClosedBy { get; set; }
}
