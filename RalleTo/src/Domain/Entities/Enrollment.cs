/*
 * Places a student in a class for an academic year. It records the enrollment date and a status
 * that starts at the enum's zero value.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class Enrollment : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid StudentId { get; set; }
    public Student? Student { get; set; }
    public Guid ClassRoomId { get; set; }
    public ClassRoom? ClassRoom { get; set; }
    public Guid AcademicYearId { get; set; }
    public AcademicYear? AcademicYear { get; set; }
    public DateOnly EnrollmentDate { get; set; }
    public EnrollmentStatus Status { get; set; }
}
