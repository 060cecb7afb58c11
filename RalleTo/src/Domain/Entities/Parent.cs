/*
 * Stores a parent account with a name, phone, optional email, source and actor. The password-login
 * flag is kept apart from the stored hash, and new accounts start active.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class Parent : BaseEntity
{
    public required string Name { get; set; }
    public required string PhoneNumber { get; set; }
    public string? Email { get; set; }
    public ParentSource Source { get; set; }
    public required string Actor { get; set; }
    public bool IsPasswordEnabled { get; set; }
    public string? PasswordHash { get; set; }
    public bool IsActive { get; set; } = true;
}
