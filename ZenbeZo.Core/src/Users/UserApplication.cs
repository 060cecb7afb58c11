namespace ZenbeZo.Core.Users;

/// <summary>
/// Input for creating an account; Email, ExtraKeys and PhoneNumber may be left null.
/// </summary>
public sealed record CreateUserRequest(
    string Name, string Username, string Template,
    string? Email = null, IReadOnlyList<string>? ExtraKeys = null, string? PhoneNumber = null);

/// <summary>A created account and its temporary password.</summary>
public sealed record CreatedUser(UserSummary User, string TemporaryPassword);

/// <summary>
/// Every field is optional, so a request can carry only the values being set.
/// </summary>
public sealed record UpdateUserRequest(
    string? Name = null, string? Email = null, IReadOnlyList<string>? Permissions = null,
    string? PhoneNumber = null, string? Template = null);

/// <summary>What a user is allowed to cover.</summary>
public sealed record AssignmentInput(
    string Kind, Guid ClassRoomId, Guid? SubjectId = null, bool AllSubjects = false);

/// <summary>
/// A stored assignment with class and subject names; SubjectId and SubjectName are nullable.
/// </summary>
public sealed record AssignmentSummary(
    Guid Id, Guid UserId, string Kind, Guid ClassRoomId, string ClassName,
    Guid? SubjectId, string? SubjectName, bool AllSubjects);

/// <summary>Owner accounts and audit log state.</summary>
public sealed record SecurityStatus(
    int ActiveOwners, bool HasSecondOwner,
    bool AuditIntact, long AuditEntries, long? AuditBrokenAt);

/// <summary>
/// One account as the People screen shows it. Email is null for an account that signs in by
/// username only; an Owner's Permissions list is empty because an Owner holds them all.
/// </summary>
public sealed record UserSummary(
    Guid Id, string Username, string Name, string? Email, string? Template,
    bool IsOwner, bool IsActive, IReadOnlyList<string> Permissions, DateTimeOffset? LastLoginAt,
    bool LockedNow, bool MustChangePassword, string? PhoneNumber);
