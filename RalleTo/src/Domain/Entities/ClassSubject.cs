/*
 * Links a class to a subject for one academic year, with an optional teacher. WeeklyFrequency
 * starts at 1 on a new instance.
 */
namespace RalleTo.Domain.Entities;

public class ClassSubject : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid ClassRoomId { get; set; }
    public ClassRoom? ClassRoom { get; set; }
    public Guid SubjectId { get; set; }
    public Subject? Subject { get; set; }
    public Guid AcademicYearId { get; set; }
    public AcademicYear? AcademicYear { get; set; }
    public Guid? TeacherId { get; set; }
    public Staff? Teacher { get; set; }
    public int WeeklyFrequency { get; set; } = 1;
}
