using RalleTo.Application.Common;

namespace RalleTo.Application.TwoFactor;

/// <summary>
/// Encrypts/decrypts TOTP secrets before they hit the database.
/// </summary>
public interface ITwoFactorSecretProtector
{
    /// <summary>
    /// Protect and Unprotect are a pair; a value stored with Protect must come back through
    /// Unprotect before it can be used as a TOTP secret.
    /// </summary>
    string Protect(string secret);
    string Unprotect(string encryptedSecret);
}

/// <summary>
/// Authenticator-app + recovery-code two-factor auth, scoped per (scheme,
/// ownerId) — school staff and platform-console staff each have their own
/// credential row per account.
/// </summary>
public interface ITwoFactorService
{
    // ── State / management (two-factor settings UI) ───────────────────────

    Task<TwoFactorStatusDto> GetStatusAsync(string scheme, Guid ownerId, CancellationToken cancellationToken = default);

    /// <summary>Creates the credential row if it doesn't exist yet; no-op otherwise.</summary>
    Task<RalleTo.Domain.Entities.TwoFactorCredential> EnsureCredentialRowAsync(string scheme, Guid ownerId, bool required, CancellationToken cancellationToken = default);

    /// <summary>Flips the admin-controlled "require two-factor" flag, creating the row if needed.</summary>
    Task SetRequiredAsync(string scheme, Guid ownerId, bool required, CancellationToken cancellationToken = default);

    /// <summary>Starts enrollment: generates a pending TOTP secret + a short-lived proof token.</summary>
    Task<BeginEnrollmentResultDto> BeginEnrollmentAsync(string scheme, Guid ownerId, string ownerEmail, CancellationToken cancellationToken = default);

    /// <summary>Confirms enrollment: verifies the pending token + TOTP code and returns one-time recovery codes.</summary>
    Task<Result<ConfirmEnrollmentResultDto>> ConfirmEnrollmentAsync(string scheme, Guid ownerId, string pendingToken, string code, CancellationToken cancellationToken = default);

    /// <summary>Turns 2FA off after re-verifying a current code.</summary>
    Task<Result> DisableAsync(string scheme, Guid ownerId, string code, CancellationToken cancellationToken = default);

    /// <summary>Replaces the account's recovery codes after re-verifying a current code.</summary>
    Task<Result<List<string>>> RegenerateRecoveryCodesAsync(string scheme, Guid ownerId, string code, CancellationToken cancellationToken = default);

    /// <summary>Wipes everything so the account must set 2FA up fresh on next sign-in.</summary>
    Task ResetAsync(string scheme, Guid ownerId, CancellationToken cancellationToken = default);

    // ── Login-challenge flow (2FA-enrolled accounts signing in) ───────────

    /// <summary>
    /// Step 1 of two-factor sign-in. Call only after the account's password
    /// has been verified. Returns a short-lived challenge token — never a real
    /// session token — that the client completes with
    /// <see cref="VerifyLoginChallengeAsync"/>.
    /// </summary>
    Task<string> IssueLoginChallengeAsync(string scheme, Guid ownerId, bool rememberMe, CancellationToken cancellationToken = default);

    /// <summary>
    /// Step 2 of two-factor sign-in. Verifies <paramref name="code"/> against the challenge.
    /// </summary>
    Task<Result<LoginChallengeResultDto>> VerifyLoginChallengeAsync(string challengeToken, string code, CancellationToken cancellationToken = default);

    /// <summary>Verifies a current code for the account.</summary>
    Task<Result> VerifyCurrentCodeAsync(string scheme, Guid ownerId, string code, CancellationToken cancellationToken = default);
}
