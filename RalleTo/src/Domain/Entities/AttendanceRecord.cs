/*
 * Two attendance shapes: a per-enrollment record that holds one status for a date within a term,
 * and a per-class submission that notes who submitted a class's attendance for a date and term.
 * Both keep the actor as a required string and stamp a UTC time at construction.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class AttendanceRecord : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid EnrollmentId { get; set; }
    public Enrollment? Enrollment { get; set; }
    public Guid TermId { get; set; }
    public Term? Term { get; set; }
    public DateOnly Date { get; set; }
    public AttendanceStatus Status { get; set; }
    public string? Note { get; set; }
    public required string MarkedBy { get; set; }
    public DateTimeOffset MarkedAt { get; set; } = DateTimeOffset.UtcNow;
}

public class AttendanceSubmission : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid ClassRoomId { get; set; }
    public Guid TermId { get; set; }
    public DateOnly Date { get; set; }
    public required string SubmittedBy { get; set; }
    public DateTimeOffset SubmittedAt { get; set; } = DateTimeOffset.UtcNow;
}
