using RalleTo.Domain.Entities;

namespace ZenbeZo.Core.Data;

/// <summary>A school login. Lite has no HTTP API and no Identity framework, so the account is its own
/// row.</summary>
public class LiteUser : BaseEntity
{
    /// <summary>The principal's record within this school. A UNIQUE link: one account per SchoolUser.</summary>
    public Guid SchoolUserId { get; set; }
    public SchoolUser? SchoolUser { get; set; }

    /// <summary>The username as the account holder wrote it; <see cref="UsernameKey"/> is the same
    /// name folded for matching, so lookups are case- and whitespace-insensitive.</summary>
    public required string Username { get; set; }
    /// <summary>
    /// The unique index is on this column, so two usernames that fold to the same key cannot both
    /// exist.
    /// </summary>
    public required string UsernameKey { get; set; }

    public string? Template { get; set; }

    /// <summary>
    /// FailedAttempts and LockedUntil are kept on the row because there is no Identity store to
    /// hold lockout state.
    /// </summary>
    public int FailedAttempts { get; set; }
    public DateTimeOffset? LockedUntil { get; set; }
    public DateTimeOffset? LastLoginAt { get; set; }

    /// <summary>A temporary PIN or reset leaves this set; the next sign-in must replace it before work
    /// begins.</summary>
    public bool MustChangePassword { get; set; }
}

/// <summary>Which classes a teacher is assigned to, and — for a subject teacher — which subjects in
/// each. One table, two shapes, told apart by <see cref="Kind"/>.</summary>
public class LiteTeacherAssignment : BaseEntity
{
    public const string ClassTeacher = "ClassTeacher";
    public const string SubjectTeacher = "SubjectTeacher";

    public Guid SchoolUserId { get; set; }
    /// <summary>
    /// Must be ClassTeacher or SubjectTeacher. The column allows 20 characters, and both values
    /// fit.
    /// </summary>
    public required string Kind { get; set; }
    public Guid ClassRoomId { get; set; }

    /// <summary>Set for a subject teacher, null for a class teacher.</summary>
    public Guid? SubjectId { get; set; }

    /// <summary>A subject teacher assigned to every subject in the class.</summary>
    public bool AllSubjects { get; set; }
}

/// <summary>An entry in the local audit chain: the sequence is continuous and every row carries its
/// predecessor's hash.</summary>
public class LiteAuditEntry : BaseEntity
{
    /// <summary>1 is the first of this file's own chain.</summary>
    public long Sequence { get; set; }
    public DateTimeOffset At { get; set; }
    public Guid? ActorUserId { get; set; }
    public required string ActorName { get; set; }
    public required string Action { get; set; }
    public string? Detail { get; set; }
    /// <summary>"" for the first. Otherwise the hash of the row sequence-1, so deleting a row is
    /// visible.</summary>
    public required string PreviousHash { get; set; }
    /// <summary>
    /// 64 characters, the same limit as PreviousHash, so each row's Hash fits as the next row's
    /// PreviousHash.
    /// </summary>
    public required string Hash { get; set; }
}

public class LiteInstallation : BaseEntity
{
    /// <summary>Written once at first run.</summary>
    public Guid InstallationId { get; set; }
    public DateTimeOffset FirstRunAt { get; set; }
    /// <summary>
    /// Stored as its own value next to FirstRunAt and written through the same UTC ticks converter.
    /// </summary>
    public DateTimeOffset HighWaterMark { get; set; }
    public string AppVersion { get; set; } = string.Empty;
}
