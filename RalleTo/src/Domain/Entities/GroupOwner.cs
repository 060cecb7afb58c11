/*
 * An owner login for a school group, holding an email, a password hash and an IsActive flag that
 * starts true.
 */
namespace RalleTo.Domain.Entities;

public class GroupOwner : BaseEntity
{
    public Guid SchoolGroupId { get; set; }
    public SchoolGroup? SchoolGroup { get; set; }
    public required string Email { get; set; }
    public required string PasswordHash { get; set; }
    public required string Name { get; set; }
    public bool IsActive { get; set; } = true;
}
