/*
 * Immutable records for the signed-in user, user accounts, permission templates, newly created
 * accounts and audit entries.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;

namespace ZenbeZo.Desktop.Infrastructure;

public sealed record MeInfo(Guid Id, Guid SchoolId, string Name, string Username, bool IsOwner,
    string Template, string[] Permissions, bool MustChangePassword)
{
    /// <summary>
    /// Uses an exact, case-sensitive match against Permissions, so a key that differs only in
    /// letter case does not grant access.
    /// </summary>
    public bool Can(string key) => Permissions.Contains(key);
}

/// <summary>
/// With System.Text.Json, Locked is bound to the JSON property "lockedNow" rather than "locked".
/// </summary>
public sealed record UserInfo(Guid Id, string Username, string Name, string? Email, string Template,
    bool IsOwner, bool IsActive, string[] Permissions, DateTimeOffset? LastLoginAt,
    [property: System.Text.Json.Serialization.JsonPropertyName("lockedNow")] bool Locked,
    bool MustChangePassword, string? PhoneNumber = null);

public sealed record TemplateInfo(string Name, string Description, bool IsOwner, string[] Keys);

public sealed record CreatedUserInfo(UserInfo User, string TemporaryPassword);

public sealed record AuditLine(long Sequence, DateTimeOffset At, string ActorName, string Action, string Detail);
