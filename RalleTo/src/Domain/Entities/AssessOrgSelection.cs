namespace RalleTo.Domain.Entities;

/// <summary>
/// One-time code carrying an authenticated user from the main Ralleto into a specific
/// Assess organisation. Mirrors the <see cref="AssessHandoffCode"/> pattern, in the reverse
/// direction.
/// </summary>
public class AssessOrgSelection : BaseEntity
{
    /// <summary>
    /// Only the hash of the one-time code is stored.
    /// </summary>
    public required string CodeHash { get; set; }
    /// <summary>
    /// The account being carried into the organisation.
    /// </summary>
    public Guid AccountId { get; set; }
    /// <summary>
    /// Carried through so the session created on exchange keeps the sign-in choice.
    /// </summary>
    public bool RememberMe { get; set; }
    /// <summary>
    /// A selection past this moment is not exchanged.
    /// </summary>
    public DateTimeOffset ExpiresAt { get; set; }
    /// <summary>
    /// Set on first exchange; a non-null value marks it as spent.
    /// </summary>
    public DateTimeOffset? UsedAt { get; set; }
}
