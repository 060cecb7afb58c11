using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using EvvoRix.Email;

namespace RalleTo.Application.Assess;

/// <summary>
/// Forgot / reset password for an Assess account.
///
/// The link goes out as an HTML email carrying the token in the query string —
/// see <see cref="EvvoRix.Email.AssessEmails.PasswordResetLinkHtml" />.
/// </summary>
public class AssessPasswordResetService : IAssessPasswordResetService
{
    /// <summary>
    /// The emailed link dies fifteen minutes after it is issued; ResetAsync refuses it once
    /// ExpiresAt has passed.
    /// </summary>
    static readonly TimeSpan TokenLifetime = TimeSpan.FromMinutes(15);

    private readonly IApplicationDbContext _db;
    private readonly IEmailSender _email;
    private readonly IPasswordHasher<AssessOrgUser> _hasher;
    private readonly IConfiguration _config;

    public AssessPasswordResetService(
        IApplicationDbContext db,
        IEmailSender email,
        IPasswordHasher<AssessOrgUser> hasher,
        IConfiguration config)
    {
        _db = db;
        _email = email;
        _hasher = hasher;
        _config = config;
    }

    public async Task RequestAsync(string email, CancellationToken cancellationToken = default)
    {
        var normalized = email.Trim().ToLowerInvariant();

        var account = await _db.AssessAccounts
            .FirstOrDefaultAsync(a => a.Email == normalized, cancellationToken);

        // Deliberately say nothing when there is no Assess account — otherwise the
        // forgot-password form doubles as a way to enumerate which addresses have one.
        if (account == null) return;

        // The greeting needs a name. An account with no sign-in membership behind it
        // has no one to greet, and no one to reset for.
        var name = await AssessAccounts.SignInMemberships(_db, account.Id)
            .OrderBy(u => u.CreatedAt).Select(u => u.Name)
            .FirstOrDefaultAsync(cancellationToken);
        // Returning quietly here keeps this case indistinguishable from an unknown address to the
        // caller.
        if (name == null) return;

        // One pending link at a time.
        _db.AssessPasswordResetRequests.RemoveRange(await _db.AssessPasswordResetRequests
            .Where(r => r.AccountId == account.Id).ToListAsync(cancellationToken));

        // 32 random bytes become a 64-character hex token. Only its hash is stored, so the raw
        // token exists only in the email.
        var rawToken = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));

        _db.AssessPasswordResetRequests.Add(new AssessPasswordResetRequest
        {
            AccountId = account.Id,
            CodeHash = SecureCodeGenerator.Hash(rawToken),
            ExpiresAt = DateTimeOffset.UtcNow.Add(TokenLifetime)
        });

        // Saved before sending, so the link in the email is already valid when it arrives; if
        // sending fails, the stored request stays and the next request replaces it.
        await _db.SaveChangesAsync(cancellationToken);

        // A trailing slash is trimmed so the path below never doubles it.
        var baseUrl = (_config["App:AssessAppBaseUrl"] ?? "https://assess.renvovex.example")
            .TrimEnd('/');
        var link = $"{baseUrl}/auth/reset-password?token={rawToken}";

        await _email.SendAsync(
            account.Email,
            name,
            "Reset your Renvovex Assess password",
            AssessEmails.PasswordResetLinkHtml(name, link),
            cancellationToken);
    }

    /// <summary>
    /// Rejects unknown, already-used and expired tokens with the same message, so a caller cannot
    /// tell which of them it hit.
    /// </summary>
    public async Task<Result> ResetAsync(string token, string newPassword, CancellationToken cancellationToken = default)
    {
        // The token is hashed the same way as at request time, so the match is on the stored hash,
        // never on the raw token.
        var hash = SecureCodeGenerator.Hash(token);

        var reset = await _db.AssessPasswordResetRequests
            .FirstOrDefaultAsync(r => r.CodeHash == hash, cancellationToken);

        if (reset == null || reset.ExpiresAt < DateTimeOffset.UtcNow)
        {
            return Result.Failure("This reset link is invalid or has expired. Request a new one.");
        }

        var account = await _db.AssessAccounts
            .FirstOrDefaultAsync(a => a.Id == reset.AccountId, cancellationToken);

        // The account survives without any member behind it; resetting a password it
        // has no one to sign in as would strand it while looking like a success.
        if (account == null || !await AssessAccounts.SignInMemberships(_db, account.Id).AnyAsync(cancellationToken))
        {
            // Same wording as an expired link, so a dead account reveals nothing more than a bad
            // token.
            return Result.Failure("This reset link is invalid or has expired. Request a new one.");
        }

        // The hasher is given no user instance; the hash depends only on the password passed in.
        account.PasswordHash = _hasher.HashPassword(null!, newPassword);
        account.PasswordChangeRequired = false;
        account.UpdatedAt = DateTimeOffset.UtcNow;

        // Removing the request makes the link single-use: a second ResetAsync with the same token
        // finds nothing.
        _db.AssessPasswordResetRequests.Remove(reset);

        // Sign every Assess session out so a stolen session dies with the old password.
        var memberIds = _db.AssessOrgUsers
            .Where(u => u.AccountId == account.Id)
            .Select(u => u.Id);

        // Only sessions of the "renvovex.assess" scheme belonging to this account's members are
        // dropped; other schemes keep their sessions.
        _db.AuthSessions.RemoveRange(await _db.AuthSessions
            .Where(s => s.Scheme == "renvovex.assess" && memberIds.Contains(s.UserId))
            .ToListAsync(cancellationToken));

        // One save covers the new hash, the consumed request and the removed sessions together.
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
