namespace RalleTo.Domain.Entities;

/// <summary>
/// One-time code proving control of an assess account. The plaintext is emailed; only
/// <see cref="CodeHash"/> is stored. Verified by re-hashing the submitted code and comparing.
/// </summary>
public class AssessLoginCode : BaseEntity
{
    /// <summary>
    /// The account this code signs in.
    /// </summary>
    public Guid AccountId { get; set; }
    public required string CodeHash { get; set; }
    public DateTimeOffset ExpiresAt { get; set; }
    /// <summary>
    /// Counts wrong guesses against this code.
    /// </summary>
    public int FailedAttempts { get; set; }
    /// <summary>
    /// Set once the code is used; a non-null value marks it as spent.
    /// </summary>
    public DateTimeOffset? UsedAt { get; set; }
}
