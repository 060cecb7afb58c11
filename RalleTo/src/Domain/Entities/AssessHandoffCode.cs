namespace RalleTo.Domain.Entities;

/// <summary>
/// One-time code carried across the Quiet Exam -> SchoolManager boundary.
/// SchoolManager exchanges <c>code</c> for a session via QuietExam's machine API.
/// The plaintext lives ONLY on the redirect URL (never persisted); <see cref="CodeHash"/>
/// is the lookup key.
/// </summary>
public class AssessHandoffCode : BaseEntity
{
    /// <summary>
    /// Only the hash is stored, so a leaked row cannot be replayed as a code.
    /// </summary>
    public required string CodeHash { get; set; }
    public Guid AssessOrgUserId { get; set; }
    /// <summary>
    /// A code past this moment is not to be exchanged.
    /// </summary>
    public DateTimeOffset ExpiresAt { get; set; }
    /// <summary>
    /// Set on first exchange; a non-null value marks the code as spent.
    /// </summary>
    public DateTimeOffset? UsedAt { get; set; }
}
