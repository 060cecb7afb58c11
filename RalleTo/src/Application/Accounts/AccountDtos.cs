/*
 * Data shapes the account endpoints read and return. They cover the signed-in user's profile with
 * school, role, permissions, plan limits and optional mobile tokens, and rows for the staff user
 * list and the session list. They also cover request bodies for inviting users, setting
 * permissions, linking staff, and changing or resetting passwords and email. Non-nullable strings
 * start as empty text and arrays start empty, so an omitted field arrives as an empty value rather
 * than null unless the property is declared nullable.
 */
using RalleTo.Domain.Constants;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Accounts;

/// <summary>
/// The signed-in school user, their school and its plan features, as the desk shows them.
/// </summary>
public record MeDto
{
    public Guid Id { get; init; }
    public Guid SchoolId { get; init; }
    public string SchoolName { get; init; } = string.Empty;
    public string SchoolSlug { get; init; } = string.Empty;
    public string? SchoolLogoUrl { get; init; }
    public string Email { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string? PhoneNumber { get; init; }
    public string Role { get; init; } = string.Empty;
    /// <summary>
    /// A flat list of permission names, unlike the per-key lists in SchoolUserDto.Permissions.
    /// </summary>
    public string[] Permissions { get; init; } = [];
    public bool PasswordChangeRequired { get; init; }
    public Guid? StaffId { get; init; }
    public string[] OnboardingToursSeen { get; init; } = [];
    public bool TwoFactorEnabled { get; init; }
    public bool TwoFactorRequired { get; init; }
    /// <summary>
    /// Starts as a new PlanLimits, so a MeDto built without limits still holds a non-null object.
    /// </summary>
    public PlanLimits Limits { get; init; } = new();
    public bool IsImpersonated { get; init; }
    /// <summary>
    /// Set only on a mobile sign-in; web sessions use the cookie.
    /// </summary>
    public AuthTokensDto? Tokens { get; init; }
}

public record SchoolUserDto
{
    public Guid Id { get; init; }
    public string Email { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string? PhoneNumber { get; init; }
    public bool IsActive { get; init; }
    public string InvitationStatus { get; init; } = string.Empty;
    public string[] Roles { get; init; } = [];
    /// <summary>
    /// Keyed by string with a list of names under each key; PermissionCount is its own field, and
    /// nothing here derives it from this dictionary.
    /// </summary>
    public Dictionary<string, IReadOnlyList<string>> Permissions { get; init; } = [];
    public int PermissionCount { get; init; }
    public DateTimeOffset? PermissionsUpdatedAt { get; init; }
    public DateTimeOffset? LastLogin { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    public bool TwoFactorEnabled { get; init; }
    public bool TwoFactorRequired { get; init; }
    public Guid? StaffId { get; init; }
    public string? StaffName { get; init; }
}

/// <summary>
/// One signed-in session as listed under Session Management.
/// </summary>
public record SessionDto(
    Guid Id,
    string? IpAddress,
    DateTimeOffset CreatedAt,
    DateTimeOffset ExpiresAt,
    bool IsCurrent,
    bool IsImpersonation,
    string? Device = null)
{
    /// <summary>
    /// Chains to the positional constructor with an empty Guid, default timestamps, both flags
    /// false and no device. This lets the record be created with no arguments and then filled
    /// through its init-only properties.
    /// </summary>
    public SessionDto() : this(default, null, default, default, false, false) { }
}

public record InviteUserRequest
{
    public string Name { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string? PhoneNumber { get; init; }
    /// <summary>
    /// An invite that omits the role gets Member; SetUserPermissionsRequest uses the same default.
    /// </summary>
    public SchoolUserRole Role { get; init; } = SchoolUserRole.Member;
    public string[] Permissions { get; init; } = [];
    public bool RequireTwoFactor { get; init; }
}

public record SetUserPermissionsRequest
{
    public SchoolUserRole Role { get; init; } = SchoolUserRole.Member;
    public string[] Permissions { get; init; } = [];
    public bool RequireTwoFactor { get; init; }
}

public record LinkStaffRequest
{
    public Guid? StaffId { get; init; }
}

public record ChangePasswordRequest
{
    /// <summary>
    /// The three values are only carried here; nothing in this record checks that the new and
    /// confirm values match.
    /// </summary>
    public string CurrentPassword { get; init; } = string.Empty;
    public string NewPassword { get; init; } = string.Empty;
    public string ConfirmPassword { get; init; } = string.Empty;
}

public record RequestEmailChangeRequest
{
    public string CurrentPassword { get; init; } = string.Empty;
    public string NewEmail { get; init; } = string.Empty;
}

public record ConfirmEmailChangeRequest
{
    public string Code { get; init; } = string.Empty;
}

public record ForgotPasswordRequest
{
    public string Email { get; init; } = string.Empty;
    public string? TurnstileToken { get; init; }
}

public record ResetPasswordRequest
{
    public string Token { get; init; } = string.Empty;
    public string NewPassword { get; init; } = string.Empty;
    public string ConfirmPassword { get; init; } = string.Empty;
    public string? TurnstileToken { get; init; }
}

/// <summary>
/// Bearer tokens for a mobile client, attached to a sign-in response only when the client is mobile.
/// </summary>
public record AuthTokensDto
{
    public string AccessToken { get; init; } = string.Empty;
    /// <summary>
    /// Each token has its own expiry, so the access token and the refresh token can lapse at
    /// different times.
    /// </summary>
    public DateTimeOffset AccessTokenExpiresAt { get; init; }
    public string RefreshToken { get; init; } = string.Empty;
    public DateTimeOffset RefreshTokenExpiresAt { get; init; }
}
