namespace RalleTo.Domain.Entities;

/// <summary>
/// One-time code allowing reset of an assess account's password. The plaintext is
/// emailed; only <see cref="CodeHash"/> is stored. Verified by re-hashing the submitted
/// code and comparing. Mirrors <see cref="AssessLoginCode"/>.
/// </summary>
public class AssessPasswordResetRequest : BaseEntity
{
    /// <summary>
    /// The account whose password can be reset.
    /// </summary>
    public Guid AccountId { get; set; }
    /// <summary>
    /// Only the hash is stored; the emailed plaintext is never saved.
    /// </summary>
    public required string CodeHash { get; set; }
    /// <summary>
    /// A code past this moment cannot reset the password.
    /// </summary>
    public DateTimeOffset ExpiresAt { get; set; }
}
