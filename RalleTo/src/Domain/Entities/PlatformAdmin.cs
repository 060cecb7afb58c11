/*
 * Represents a platform administrator with an email, a password hash, a name, a role and a
 * permission array that starts empty. A new admin is active and not an owner, must use two-factor,
 * and needs no password change unless one is set.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class PlatformAdmin : BaseEntity
{
    public required string Email { get; set; }
    public required string PasswordHash { get; set; }
    public required string Name { get; set; }
    public PlatformAdminRole Role { get; set; }
    public bool IsOwner { get; set; } = false;
    public bool IsActive { get; set; } = true;
    public string[] Permissions { get; set; } = [];
    public bool TwoFactorRequired { get; set; } = true;
    public DateTimeOffset? LastSeenNotificationsAt { get; set; }
    public bool PasswordChangeRequired { get; set; } = false;
}
