/*
 * Handles sign-in by an emailed six-digit code and the account setting that allows it.
 * RequestAsync and VerifyAsync both find the account through FindAsync and refuse it when code
 * sign-in is off or it has no sign-in memberships. RequestAsync replaces every earlier code for
 * the account with one new code, stores only its hash, and emails the plain digits. VerifyAsync
 * checks a typed code against the newest unused, unexpired code, which passes at most once.
 * SetEnabledAsync switches the flag, asking for the current password to turn it on and deleting
 * any outstanding codes when turning it off.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using EvvoRix.Email;

namespace RalleTo.Application.Assess;

/// <summary>See <see cref="IAssessCodeLoginService"/>.</summary>
public class AssessCodeLoginService : IAssessCodeLoginService
{
    /// <summary>
    /// Once a code has this many wrong guesses, VerifyAsync marks it used, so the code stops
    /// matching and the candidate has to request a new one.
    /// </summary>
    private const int MaxFailedAttempts = 5;
    private static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(10);
    private static readonly TimeSpan ResendCooldown = TimeSpan.FromSeconds(60);

    private readonly IApplicationDbContext _db;
    private readonly IPasswordHasher<AssessOrgUser> _hasher;
    private readonly IEmailSender _email;
    private readonly IOtpResendThrottleService _throttle;

    public AssessCodeLoginService(
        IApplicationDbContext db,
        IPasswordHasher<AssessOrgUser> hasher,
        IEmailSender email,
        IOtpResendThrottleService throttle)
    {
        _db = db;
        _hasher = hasher;
        _email = email;
        _throttle = throttle;
    }

    public async Task RequestAsync(string email, CancellationToken cancellationToken = default)
    {
        // Every early return gives the caller the same completed task as a sent code, so an
        // unknown or disabled email looks the same as a real one.
        var account = await FindAsync(email, cancellationToken);
        if (account is null || !account.CodeLoginEnabled) return;

        // Sorting by CreatedAt makes memberships[0] the oldest membership, and its name is used in
        // both the greeting and the audit entry.
        var memberships = await AssessAccounts.SignInMemberships(_db, account.Id).OrderBy(u => u.CreatedAt).ToListAsync(cancellationToken);
        if (memberships.Count == 0) return;

        // Cool down resends so the inbox cannot be flooded with codes.
        var key = $"assess-login-code:{account.Id}";
        // A non-null result from the throttle means the cooldown for this account is still
        // running, so no code is made or sent.
        if ((await _throttle.CheckAndMarkAsync(key, ResendCooldown, cancellationToken)) is not null) return;

        // Only the newest code is valid, so retire the rest before adding one.
        var stale = await _db.AssessLoginCodes.Where(c => c.AccountId == account.Id).ToListAsync(cancellationToken);
        // The removal and the new row below are saved together by the single SaveChangesAsync
        // call, which leaves one live code per account.
        _db.AssessLoginCodes.RemoveRange(stale);

        var code = SecureCodeGenerator.GenerateNumericCode(6);
        _db.AssessLoginCodes.Add(new AssessLoginCode
        {
            AccountId = account.Id,
            CodeHash = SecureCodeGenerator.Hash(code),
            ExpiresAt = DateTimeOffset.UtcNow.Add(CodeLifetime),
        });

        // The audit entry gets an organisation only when there is exactly one membership, because
        // with several there is no single organisation to name.
        var first = memberships[0];
        AssessAudit.Record(_db, "auth.code_requested", "Asked for a sign-in code.",
            organizationId: memberships.Count == 1 ? first.OrganizationId : null, actorEmail: account.Email, actorName: first.Name);

        // The save happens before the email, so if sending throws, the old codes are already gone
        // and the new one is stored but was never delivered.
        await _db.SaveChangesAsync(cancellationToken);

        await _email.SendAsync(account.Email, first.Name, "Your Renvovex Assess sign-in code",
            AssessEmails.LoginCodeHtml(first.Name, code), cancellationToken);
    }

    public async Task<AssessAccount?> VerifyAsync(string email, string code, CancellationToken cancellationToken = default)
    {
        var account = await FindAsync(email, cancellationToken);
        if (account is null || !account.CodeLoginEnabled) return null;

        // Refused when no active desk remains, so a school that has been removed cannot be reached this way.
        if (!await AssessAccounts.SignInMemberships(_db, account.Id).AnyAsync(cancellationToken)) return null;

        // The time is read once, so the expiry filter and the UsedAt stamp use the same instant.
        var now = DateTimeOffset.UtcNow;
        var challenge = await _db.AssessLoginCodes
            .Where(c => c.AccountId == account.Id && c.UsedAt == null && c.ExpiresAt > now)
            .OrderByDescending(c => c.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);
        // A missing, expired, used or burned code gives the same null as a wrong one.
        if (challenge is null) return null;

        // Compare hashes rather than the digits themselves.
        if (challenge.CodeHash != SecureCodeGenerator.Hash(code.Trim()))
        {
            challenge.FailedAttempts++;
            // For example, with four earlier misses the fifth one brings the count to 5, which
            // meets the limit and retires the code.
            if (challenge.FailedAttempts >= MaxFailedAttempts) challenge.UsedAt = now;
            await _db.SaveChangesAsync(cancellationToken);
            return null;
        }

        // Stamping UsedAt makes the code single-use, because the lookup only picks rows where
        // UsedAt is null.
        challenge.UsedAt = now;

        await _db.SaveChangesAsync(cancellationToken);
        return account;
    }

    public async Task<Result> SetEnabledAsync(Guid userId, bool enabled, string? currentPassword, CancellationToken cancellationToken = default)
    {
        var user = await _db.AssessOrgUsers.Include(u => u.Account)
            .FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        if (user is null) return Result.Failure("Account not found.");
        // Users linked to a school user, or without their own account, have no password here to
        // guard the setting, so they are refused.
        if (user.SchoolUserId is not null || user.Account is null)
            return Result.Failure("You sign in from your school desk, so code sign-in is not available.");

        var account = user.Account;

        // Relaxing your sign-in security takes your current password, the same bar as changing it.
        if (enabled)
        {
            // Only Failed is rejected, so a result asking for a rehash still counts as the right
            // password.
            if (string.IsNullOrEmpty(currentPassword)
                || _hasher.VerifyHashedPassword(null!, account.PasswordHash, currentPassword) == PasswordVerificationResult.Failed)
                return Result.Failure("Your current password is not right.");
        }

        account.CodeLoginEnabled = enabled;
        account.UpdatedAt = DateTimeOffset.UtcNow;

        // Deleting the codes here means a code sent before the switch was turned off cannot be
        // used if the switch is turned back on within its lifetime.
        if (!enabled)
        {
            var outstanding = await _db.AssessLoginCodes.Where(c => c.AccountId == account.Id).ToListAsync(cancellationToken);
            _db.AssessLoginCodes.RemoveRange(outstanding);
        }

        AssessAudit.Record(_db, "auth.code_login_setting",
            enabled ? "Turned on sign-in by emailed code." : "Turned off sign-in by emailed code.",
            organizationId: user.OrganizationId, actorEmail: user.Email, actorName: user.Name, "Success");

        await _db.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }

    private Task<AssessAccount?> FindAsync(string email, CancellationToken cancellationToken)
    {
        // The match is exact against the trimmed, lowercased input, so only accounts stored with a
        // lowercase email can be found.
        var normalized = email.Trim().ToLowerInvariant();
        return _db.AssessAccounts.FirstOrDefaultAsync(a => a.Email == normalized, cancellationToken);
    }
}
