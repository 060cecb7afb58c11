/*
 * A subject in one school, with an optional code, a core flag, and active by default.
 */
namespace RalleTo.Domain.Entities;

public class Subject : BaseEntity
{
    public Guid SchoolId { get; set; }

    public required string SubjectName { get; set; }
    public string? SubjectCode { get; set; }
    public bool IsCore { get; set; }
    public bool IsActive { get; set; } = true;
}
