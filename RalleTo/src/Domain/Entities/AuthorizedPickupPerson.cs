/*
 * A person allowed to collect a given student, with a required name, relationship and phone, an
 * optional photo URL, and an IsActive flag that starts true.
 */
namespace RalleTo.Domain.Entities;

public class AuthorizedPickupPerson : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid StudentId { get; set; }
    public Student? Student { get; set; }
    public required string Name { get; set; }
    public required string Relationship { get; set; }
    public required string PhoneNumber { get; set; }
    public string? PhotoUrl { get; set; }
    public bool IsActive { get; set; } = true;
}
