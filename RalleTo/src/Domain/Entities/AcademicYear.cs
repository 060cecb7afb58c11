/*
 * Academic year of one school, running StartYear to EndYear, with its terms, class subjects and
 * enrollments.
 */
namespace RalleTo.Domain.Entities;

public class AcademicYear : BaseEntity
{
    public Guid SchoolId { get; set; }
    public string Name { get; set; } = default!;
    public int StartYear { get; set; }
    public int EndYear { get; set; }
    public bool IsCurrent { get; set; }
    /// <summary>
    /// Starts as an empty list, so a new instance needs no null check.
    /// </summary>
    public ICollection<Term> Terms { get; set; } = new List<Term>();
    public ICollection<ClassSubject> ClassSubjects { get; set; } = new List<ClassSubject>();
    public ICollection<Enrollment> Enrollments { get; set; } = new List<Enrollment>();
}
