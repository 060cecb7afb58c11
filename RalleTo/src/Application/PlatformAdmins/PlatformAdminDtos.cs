/*
 * Read models and requests for platform console admins: the admin profile, the login result,
 * registration, invitation, password change and permission updates.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.PlatformAdmins;

public record PlatformAdminDto
{
    public Guid Id { get; init; }
    public string Email { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    /// <summary>
    /// Role is a string here, though InvitePlatformAdminRequest takes it as the PlatformAdminRole
    /// enum.
    /// </summary>
    public string Role { get; init; } = string.Empty;
    public bool IsActive { get; init; }
    public bool IsOwner { get; init; }
    public List<string> Permissions { get; init; } = [];
    public bool PasswordChangeRequired { get; init; }
    public bool TwoFactorEnabled { get; init; }
    public bool TwoFactorRequired { get; init; }
}

public record PlatformLoginResultDto
{
    /// <summary>
    /// ChallengeToken and Admin are both nullable, so a login result need not carry both.
    /// </summary>
    public bool RequiresTwoFactor { get; init; }
    public string? ChallengeToken { get; init; }
    public PlatformAdminDto? Admin { get; init; }
}

public record RegisterPlatformAdminRequest
{
    public string Email { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Password { get; init; } = string.Empty;
}

public record InvitePlatformAdminRequest
{
    public string Email { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public PlatformAdminRole Role { get; init; }
    public List<string> Permissions { get; init; } = [];
    public bool RequireTwoFactor { get; init; }
}

public record ChangePlatformAdminPasswordRequest
{
    public string CurrentPassword { get; init; } = string.Empty;
    public string NewPassword { get; init; } = string.Empty;
}

public record UpdatePlatformAdminPermissionsRequest
{
    /// <summary>
    /// The request sends the whole permission list, and this shape has no add or remove operation.
    /// </summary>
    public List<string> Permissions { get; init; } = [];
}
