/*
 * A class within a school, with a required name, an optional code and period group, an IsActive
 * flag that starts true, and empty lists of its subjects and enrollments.
 */
namespace RalleTo.Domain.Entities;

public class ClassRoom : BaseEntity
{
    public Guid SchoolId { get; set; }
    public required string ClassName { get; set; }
    public string? ClassCode { get; set; }
    public bool IsActive { get; set; } = true;

    public Guid? TimetablePeriodGroupId { get; set; }
    public TimetablePeriodGroup? TimetablePeriodGroup { get; set; }

    public ICollection<ClassSubject> ClassSubjects { get; set; } = new List<ClassSubject>();
    public ICollection<Enrollment> Enrollments { get; set; } = new List<Enrollment>();
}
