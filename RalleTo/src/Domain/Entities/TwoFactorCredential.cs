namespace RalleTo.Domain.Entities;

/// <summary>
/// Two-factor authentication (TOTP) enrolment for an account. The secret is stored encrypted
/// (the TOTP secret can seed every future code, so it must never sit in plaintext); the recovery
/// codes are stored as hashes so a database read can't be replayed to sign in.
/// </summary>
public class TwoFactorCredential : BaseEntity
{
    /// <summary>
    /// The 2FA scheme this credential enrols for — <c>RenvovexConstants.AuthSchemes.Admin</c>
    /// (the school-admin portal, keyed to a platform user) or <c>RenvovexConstants.AuthSchemes.Parent</c>
    /// (the parent app, keyed to a guardian).
    /// </summary>
    public required string Scheme { get; set; }

    /// <summary>
    /// The account this credential belongs to under <see cref="Scheme"/> — the platform user for
    /// <c>RenvovexConstants.AuthSchemes.Admin</c>, the guardian for <c>RenvovexConstants.AuthSchemes.Parent</c>.
    /// There is at most one credential per (scheme, owner).
    /// </summary>
    public Guid OwnerId { get; set; }

    /// <summary>
    /// Ciphertext of the TOTP secret key. Null until the user starts enrolment, and only ever
    /// decrypted to verify a code.
    /// </summary>
    public string? SecretEncrypted { get; set; }

    /// <summary>
    /// True once enrolment has been confirmed with a first valid code. Login then requires a
    /// second step.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Mandatory flag — when set, 2FA is required for this account.
    /// </summary>
    public bool Required { get; set; }

    /// <summary>Hashes of each unused single-use recovery code.</summary>
    public string[] RecoveryCodeHashes { get; set; } = [];

    /// <summary>
    /// Null until enrolment is confirmed; it is set together with Enabled.
    /// </summary>
    public DateTimeOffset? EnabledAt { get; set; }
}
