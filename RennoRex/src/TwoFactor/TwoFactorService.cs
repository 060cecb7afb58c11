/*
 * Provides per-scheme two-factor authentication: TOTP authenticator codes plus one-time recovery
 * codes, with enrollment and login split into two steps each. Each step is linked to the next by a
 * random token that points at a short-lived Redis entry holding a small JSON record. Credentials
 * persist in a database row keyed by scheme and owner, and the TOTP secret is saved only in
 * protected form. Changes that switch protection on or off bump the user's auth epoch. Failed
 * login codes feed a lockout counter kept per scheme.
 */
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using OtpNet;
using RalleTo.Application.Common;
using RalleTo.Application.Identity;
using RalleTo.Application.TwoFactor;
using RalleTo.Domain.Entities;
using RennoRex.RateLimiting;
using StackExchange.Redis;

namespace RennoRex.TwoFactor;

/// <summary>
/// Backend-owned TOTP authenticator app + recovery code 2FA for any Renvovex app
/// (Desk, Console, Portal, Assess). Secrets are stored encrypted; login challenges
/// and pending enrollments are short-lived Redis keys.
/// </summary>
public sealed class TwoFactorService : ITwoFactorService
{
    /// <summary>
    /// 20 random bytes give a 160-bit TOTP secret, which encodes to exactly 32 Base32 characters
    /// with no padding.
    /// </summary>
    private const int SecretLengthBytes = 20;
    /// <summary>
    /// Both confirming enrollment and regenerating codes issue this many recovery codes, and either
    /// one replaces every stored hash.
    /// </summary>
    private const int RecoveryCodeCount = 10;
    /// <summary>
    /// Pending enrollments and login challenges both live this long in Redis, so an unfinished step
    /// simply expires without any cleanup code.
    /// </summary>
    private static readonly TimeSpan PendingEnrollmentTtl = TimeSpan.FromMinutes(5);
    private static readonly TimeSpan LoginChallengeTtl = TimeSpan.FromMinutes(5);

    private readonly IApplicationDbContext _db;
    private readonly IConnectionMultiplexer _redis;
    private readonly ITwoFactorSecretProtector _protector;
    /// <summary>
    /// Counts failed login codes under a 2FA-specific scope. Only VerifyLoginChallengeAsync uses
    /// it.
    /// </summary>
    private readonly ILoginLockoutService _lockout;
    /// <summary>
    /// Bumping a user's epoch after protection changes forces the user to sign in again.
    /// </summary>
    private readonly IAuthEpochService _epochs;
    private readonly ILogger<TwoFactorService> _logger;

    public TwoFactorService(IApplicationDbContext db, IConnectionMultiplexer redis,
        ITwoFactorSecretProtector protector, ILoginLockoutService lockout,
        IAuthEpochService epochs, ILogger<TwoFactorService> logger)
    {
        _db = db;
        _redis = redis;
        _protector = protector;
        _lockout = lockout;
        _epochs = epochs;
        _logger = logger;
    }

    /// <summary>
    /// Suffixing the scheme with "-2fa" keeps code failures in a lockout counter separate for each
    /// scheme.
    /// </summary>
    private static string LockoutScope(string scheme) => $"{scheme}-2fa";

    /// <summary>
    /// The issuer text appears in the authenticator app entry. Any scheme not listed falls back to
    /// the last generic name.
    /// </summary>
    private static string IssuerFor(string scheme) => scheme switch
    {
        "renvovex.desk" => "Renvovex Desk",
        "renvovex.console" => "Renvovex Console",
        "renvovex.portal" => "Renvovex Portal",
        "renvovex.assess" => "Renvovex Assess",
        _ => "Renvovex",
    };

    private static RedisKey PendingKey(string token) => $"2fa:pending:{token}";
    private static RedisKey ChallengeKey(string token) => $"2fa:challenge:{token}";

    /// <summary>
    /// 32 random bytes become 44 Base64 characters, including one '=' pad. Trimming the pad and
    /// swapping '+' and '/' leaves a 43-character URL-safe token.
    /// </summary>
    private static string NewToken() =>
        Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))
            .Replace('+', '-').Replace('/', '_').TrimEnd('=');

    /// <summary>
    /// This is a read-only lookup with no tracking. When no row exists, both flags report false.
    /// </summary>
    public async Task<TwoFactorStatusDto> GetStatusAsync(string scheme, Guid ownerId, CancellationToken cancellationToken = default)
    {
        var row = await _db.TwoFactorCredentials.AsNoTracking()
            .FirstOrDefaultAsync(c => c.Scheme == scheme && c.OwnerId == ownerId, cancellationToken);

        return new TwoFactorStatusDto
        {
            Enabled = row?.Enabled ?? false,
            Required = row?.Required ?? false,
        };
    }

    /// <summary>
    /// An existing row is returned unchanged, so the required argument only takes effect when a new
    /// disabled row is created.
    /// </summary>
    public async Task<TwoFactorCredential> EnsureCredentialRowAsync(string scheme, Guid ownerId, bool required, CancellationToken cancellationToken = default)
    {
        var credential = await _db.TwoFactorCredentials
            .FirstOrDefaultAsync(c => c.Scheme == scheme && c.OwnerId == ownerId, cancellationToken);

        if (credential != null)
            return credential;

        credential = new TwoFactorCredential
        {
            Scheme = scheme,
            OwnerId = ownerId,
            Enabled = false,
            Required = required,
        };
        _db.TwoFactorCredentials.Add(credential);
        await _db.SaveChangesAsync(cancellationToken);
        return credential;
    }

    /// <summary>
    /// Works as an upsert. A missing row is created disabled with the given flag, and an existing
    /// row only has Required changed, never Enabled.
    /// </summary>
    public async Task SetRequiredAsync(string scheme, Guid ownerId, bool required, CancellationToken cancellationToken = default)
    {
        var credential = await _db.TwoFactorCredentials
            .FirstOrDefaultAsync(c => c.Scheme == scheme && c.OwnerId == ownerId, cancellationToken);

        if (credential == null)
        {
            _db.TwoFactorCredentials.Add(new TwoFactorCredential
            {
                Scheme = scheme,
                OwnerId = ownerId,
                Enabled = false,
                Required = required,
            });
        }
        else
        {
            credential.Required = required;
        }

        await _db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Nothing is written to the database here. The secret lives only in the Redis entry until
    /// ConfirmEnrollmentAsync proves the user can produce a valid code from it.
    /// </summary>
    public async Task<BeginEnrollmentResultDto> BeginEnrollmentAsync(string scheme, Guid ownerId, string ownerEmail, CancellationToken cancellationToken = default)
    {
        var secretBytes = KeyGeneration.GenerateRandomKey(SecretLengthBytes);
        var secret = Base32Encoding.ToString(secretBytes);
        var token = NewToken();

        var pending = new PendingEnrollment(scheme, ownerId, secret);
        var json = System.Text.Json.JsonSerializer.Serialize(pending);

        var db = _redis.GetDatabase();
        // Each call stores a separate pending entry under a new token, so starting enrollment
        // twice yields two independent secrets.
        await db.StringSetAsync(PendingKey(token), json, PendingEnrollmentTtl);

        // The issuer and email are escaped because both go into the URI label and query, where
        // characters like ':' or '@' would break parsing.
        var issuer = Uri.EscapeDataString(IssuerFor(scheme));
        var accountLabel = Uri.EscapeDataString(ownerEmail);
        var otpauthUri =
            $"otpauth://totp/{issuer}:{accountLabel}?secret={secret}&issuer={issuer}&digits=6&period=30";

        return new BeginEnrollmentResultDto
        {
            PendingToken = token,
            Secret = secret,
            OtpauthUri = otpauthUri,
        };
    }

    public async Task<Result<ConfirmEnrollmentResultDto>> ConfirmEnrollmentAsync(string scheme, Guid ownerId, string pendingToken, string code, CancellationToken cancellationToken = default)
    {
        PendingEnrollment pending;
        try
        {
            var db = _redis.GetDatabase();
            // Redis failures and JSON deserialization failures both fall into the catch below and
            // return a generic message instead of throwing.
            var value = await db.StringGetAsync(PendingKey(pendingToken));
            if (!value.HasValue)
                return Result<ConfirmEnrollmentResultDto>.Failure("This enrollment has expired. Start again.");
            pending = System.Text.Json.JsonSerializer.Deserialize<PendingEnrollment>((string)value!);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Reading pending 2FA enrollment failed.");
            return Result<ConfirmEnrollmentResultDto>.Failure("Something went wrong. Please try again.");
        }

        // A token presented under a different scheme or owner gets the same reply as an expired
        // one, so the caller learns nothing about whose enrollment it is.
        if (pending.Scheme != scheme || pending.OwnerId != ownerId)
            return Result<ConfirmEnrollmentResultDto>.Failure("This enrollment has expired. Start again.");

        if (!VerifyCode(pending.Secret, code))
            return Result<ConfirmEnrollmentResultDto>.Failure("Invalid code. Check your authenticator app and try again.");

        // Generate recovery codes (shown once). Stored hashed only.
        var recoveryCodes = Enumerable.Range(0, RecoveryCodeCount)
            .Select(_ => SecureCodeGenerator.GenerateAlphanumericCode(5) + "-" + SecureCodeGenerator.GenerateAlphanumericCode(5))
            .ToList();

        // The row may not exist yet if EnsureCredentialRowAsync or SetRequiredAsync never ran, so
        // it is created here. Required then keeps its default.
        var credential = await _db.TwoFactorCredentials
            .FirstOrDefaultAsync(c => c.Scheme == scheme && c.OwnerId == ownerId, cancellationToken);

        if (credential == null)
        {
            credential = new TwoFactorCredential { Scheme = scheme, OwnerId = ownerId };
            _db.TwoFactorCredentials.Add(credential);
        }

        // Only the protected form of the secret is stored. VerifyCodeOrRecoveryCode reverses this
        // with Unprotect on every check.
        credential.SecretEncrypted = _protector.Protect(pending.Secret);
        credential.Enabled = true;
        credential.EnabledAt = DateTimeOffset.UtcNow;
        credential.RecoveryCodeHashes = recoveryCodes.Select(SecureCodeGenerator.Hash).ToArray();
        credential.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);
        // The pending key is deleted only after the save succeeds, so a failed save leaves the
        // enrollment retryable until its TTL runs out.
        await DeleteRedisKeyAsync(PendingKey(pendingToken));

        // Force a re-login so existing tokens/sessions are invalidated once 2FA
        // protection is in place.
        await _epochs.BumpUserAsync(scheme, ownerId);

        // These plain recovery codes are returned only here. Afterwards only their hashes exist.
        return Result<ConfirmEnrollmentResultDto>.Success(new ConfirmEnrollmentResultDto
        {
            RecoveryCodes = recoveryCodes,
        });
    }

    /// <summary>
    /// Turning protection off requires proof: either a current TOTP code or an unused recovery
    /// code.
    /// </summary>
    public async Task<Result> DisableAsync(string scheme, Guid ownerId, string code, CancellationToken cancellationToken = default)
    {
        var credential = await _db.TwoFactorCredentials
            .FirstOrDefaultAsync(c => c.Scheme == scheme && c.OwnerId == ownerId, cancellationToken);

        if (credential == null || !credential.Enabled)
            return Result.Failure("Two-factor authentication is not enabled.");

        if (!VerifyCodeOrRecoveryCode(credential, code, out _))
            return Result.Failure("Invalid code.");

        // Clears the secret, the enable time and all recovery hashes, so no old code can pass
        // later checks. The epoch bump then ends any existing sessions.
        credential.Enabled = false;
        credential.SecretEncrypted = null;
        credential.EnabledAt = null;
        credential.RecoveryCodeHashes = Array.Empty<string>();
        credential.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        await _epochs.BumpUserAsync(scheme, ownerId);
        return Result.Success();
    }

    /// <summary>
    /// Once a code is proven valid, every earlier recovery code is replaced. No epoch bump follows,
    /// because protection stays on.
    /// </summary>
    public async Task<Result<List<string>>> RegenerateRecoveryCodesAsync(string scheme, Guid ownerId, string code, CancellationToken cancellationToken = default)
    {
        var credential = await _db.TwoFactorCredentials
            .FirstOrDefaultAsync(c => c.Scheme == scheme && c.OwnerId == ownerId, cancellationToken);

        if (credential == null || !credential.Enabled)
            return Result<List<string>>.Failure("Two-factor authentication is not enabled.");

        if (!VerifyCodeOrRecoveryCode(credential, code, out _))
            return Result<List<string>>.Failure("Invalid code.");

        var recoveryCodes = Enumerable.Range(0, RecoveryCodeCount)
            .Select(_ => SecureCodeGenerator.GenerateAlphanumericCode(5) + "-" + SecureCodeGenerator.GenerateAlphanumericCode(5))
            .ToList();

        credential.RecoveryCodeHashes = recoveryCodes.Select(SecureCodeGenerator.Hash).ToArray();
        credential.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return Result<List<string>>.Success(recoveryCodes);
    }

    /// <summary>
    /// Unlike DisableAsync, no code is asked for. A missing row is a silent no-op, and Required is
    /// left as it was.
    /// </summary>
    public async Task ResetAsync(string scheme, Guid ownerId, CancellationToken cancellationToken = default)
    {
        var credential = await _db.TwoFactorCredentials
            .FirstOrDefaultAsync(c => c.Scheme == scheme && c.OwnerId == ownerId, cancellationToken);

        if (credential == null)
            return;

        credential.Enabled = false;
        credential.SecretEncrypted = null;
        credential.EnabledAt = null;
        credential.RecoveryCodeHashes = Array.Empty<string>();
        credential.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        await _epochs.BumpUserAsync(scheme, ownerId);
    }

    /// <summary>
    /// Binds the token to the scheme, the owner and the remember-me choice for five minutes. The
    /// caller later hands the token back to VerifyLoginChallengeAsync together with the user's
    /// code.
    /// </summary>
    public async Task<string> IssueLoginChallengeAsync(string scheme, Guid ownerId, bool rememberMe, CancellationToken cancellationToken = default)
    {
        var token = NewToken();
        var value = System.Text.Json.JsonSerializer.Serialize(new LoginChallenge(scheme, ownerId, rememberMe));
        var db = _redis.GetDatabase();
        await db.StringSetAsync(ChallengeKey(token), value, LoginChallengeTtl);
        return token;
    }

    public async Task<Result<LoginChallengeResultDto>> VerifyLoginChallengeAsync(string challengeToken, string code, CancellationToken cancellationToken = default)
    {
        LoginChallenge challenge;
        try
        {
            var db = _redis.GetDatabase();
            var value = await db.StringGetAsync(ChallengeKey(challengeToken));
            if (!value.HasValue)
                return Result<LoginChallengeResultDto>.Failure("Your session expired. Please sign in again.");
            challenge = System.Text.Json.JsonSerializer.Deserialize<LoginChallenge>((string)value!);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Reading a 2FA login challenge failed.");
            return Result<LoginChallengeResultDto>.Failure("Something went wrong. Please try again.");
        }

        // The lockout is checked before any code is verified. While locked, even a correct code is
        // rejected.
        var lockoutScope = LockoutScope(challenge.Scheme);
        var lockout = await _lockout.CheckAsync(lockoutScope, challenge.OwnerId);
        if (lockout.IsLocked)
            return Result<LoginChallengeResultDto>.Failure($"Too many incorrect codes. Try again in {lockout.MinutesRemaining} minutes.");

        var credential = await _db.TwoFactorCredentials
            .FirstOrDefaultAsync(c => c.Scheme == challenge.Scheme && c.OwnerId == challenge.OwnerId, cancellationToken);

        // A disabled or deleted credential since the challenge was issued is treated like an
        // expired session.
        if (credential == null || !credential.Enabled)
            return Result<LoginChallengeResultDto>.Failure("Your session expired. Please sign in again.");

        if (!VerifyCodeOrRecoveryCode(credential, code, out var recoveryCodeUsed))
        {
            // Only failures go to the lockout service. A null or unlocked result with no attempts
            // left gives the plain message. For example, AttemptsLeft 2 gives "Invalid code. 2
            // attempts left."
            var softLock = await _lockout.RegisterFailureAsync(lockoutScope, challenge.OwnerId);
            var message = softLock is { IsLocked: true } locked
                ? $"Too many incorrect codes. Try again in {locked.LockMinutes} minutes."
                : softLock is { AttemptsLeft: > 0 } remaining
                    ? $"Invalid code. {remaining.AttemptsLeft} attempts left."
                    : "Invalid code.";
            return Result<LoginChallengeResultDto>.Failure(message);
        }

        // VerifyCodeOrRecoveryCode removed the used hash only on the tracked entity, so it must be
        // saved here or that recovery code would work again.
        if (recoveryCodeUsed)
        {
            credential.UpdatedAt = DateTimeOffset.UtcNow;
            await _db.SaveChangesAsync(cancellationToken);
        }

        // On success the failure count resets, and the challenge key is deleted so the same token
        // cannot finish a second login.
        await _lockout.ClearAsync(lockoutScope, challenge.OwnerId);
        await DeleteRedisKeyAsync(ChallengeKey(challengeToken));

        return Result<LoginChallengeResultDto>.Success(new LoginChallengeResultDto
        {
            Scheme = challenge.Scheme,
            OwnerId = challenge.OwnerId,
            RememberMe = challenge.RememberMe,
        });
    }

    /// <summary>
    /// Performs a check on a signed-in user without touching the lockout counters, but it still
    /// uses up a recovery code when one is given.
    /// </summary>
    public async Task<Result> VerifyCurrentCodeAsync(string scheme, Guid ownerId, string code, CancellationToken cancellationToken = default)
    {
        var credential = await _db.TwoFactorCredentials
            .FirstOrDefaultAsync(c => c.Scheme == scheme && c.OwnerId == ownerId, cancellationToken);

        if (credential == null || !credential.Enabled)
            return Result.Failure("Two-factor authentication is not enabled.");

        if (!VerifyCodeOrRecoveryCode(credential, code, out var recoveryCodeUsed))
            return Result.Failure("Invalid code.");

        if (recoveryCodeUsed)
        {
            credential.UpdatedAt = DateTimeOffset.UtcNow;
            await _db.SaveChangesAsync(cancellationToken);
        }

        return Result.Success();
    }

    private bool VerifyCode(string base32Secret, string code)
    {
        // Blank input is rejected before the secret is decoded or a Totp is built.
        if (string.IsNullOrWhiteSpace(code))
            return false;

        var secretBytes = Base32Encoding.ToBytes(base32Secret);
        var totp = new Totp(secretBytes);
        // A window of one step on each side, with OtpNet's default 30-second step, accepts the
        // previous, current or next code, about a 90-second span.
        return totp.VerifyTotp(code.Trim(), out _, new VerificationWindow(previous: 1, future: 1));
    }

    /// <summary>
    /// TOTP is tried first. Any code that fails it, including a six-digit one, is also checked
    /// against the recovery hashes.
    /// </summary>
    private bool VerifyCodeOrRecoveryCode(TwoFactorCredential credential, string code, out bool recoveryCodeUsed)
    {
        recoveryCodeUsed = false;

        if (string.IsNullOrWhiteSpace(code))
            return false;

        if (credential.SecretEncrypted != null)
        {
            var secret = _protector.Unprotect(credential.SecretEncrypted);
            if (VerifyCode(secret, code))
                return true;
        }

        // The input is trimmed and upper-cased before hashing, so it matches only if the stored
        // hashes were made from codes in that same form.
        var hashed = SecureCodeGenerator.Hash(code.Trim().ToUpperInvariant());
        if (credential.RecoveryCodeHashes.Contains(hashed))
        {
            // Removing the matched hash makes the recovery code single-use, but only in memory.
            // Each caller must save for the removal to persist.
            credential.RecoveryCodeHashes = credential.RecoveryCodeHashes.Where(h => h != hashed).ToArray();
            recoveryCodeUsed = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Errors are logged and swallowed because the key expires through its TTL anyway. A failed
    /// delete therefore never turns an already completed step into an error.
    /// </summary>
    private async Task DeleteRedisKeyAsync(RedisKey key)
    {
        try
        {
            var db = _redis.GetDatabase();
            await db.KeyDeleteAsync(key);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Deleting a one-time 2FA Redis key failed (it will still expire via its TTL).");
        }
    }

    /// <summary>
    /// These structs are the JSON stored in Redis. Renaming their properties would make entries
    /// written before the change unreadable until they expire.
    /// </summary>
    private readonly record struct PendingEnrollment(string Scheme, Guid OwnerId, string Secret);
    private readonly record struct LoginChallenge(string Scheme, Guid OwnerId, bool RememberMe);
}
