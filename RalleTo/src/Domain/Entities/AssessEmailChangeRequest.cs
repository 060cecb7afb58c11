namespace RalleTo.Domain.Entities;

/// <summary>A request to move an <see cref="AssessAccount"/> to a new email — the
/// change only happens once a code emailed to the *new* address is confirmed,
/// which is what proves the person asking actually owns it.</summary>
public class AssessEmailChangeRequest : BaseEntity
{
    /// <summary>
    /// One pending move of an account to a new address; the old email stays until the code is
    /// confirmed.
    /// </summary>
    public Guid AccountId { get; set; }
    public required string NewEmail { get; set; }
    /// <summary>
    /// Only a hash of the emailed code is stored.
    /// </summary>
    public required string CodeHash { get; set; }
    public DateTimeOffset ExpiresAt { get; set; }
    /// <summary>
    /// Counts wrong code entries against this request.
    /// </summary>
    public int FailedAttempts { get; set; }
}
