/*
 * Links one parent to one student, with an optional label for the relationship.
 */
namespace RalleTo.Domain.Entities;

public class ParentStudent : BaseEntity
{
    public required Guid ParentId { get; set; }
    public required Guid StudentId { get; set; }
    public string? Relationship { get; set; }
}
