using System.Security.Cryptography;
using System.Text;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.TwoFactor;
using RalleTo.Domain.Entities;
using EvvoRix.Email;

namespace RalleTo.Application.Assess;

public sealed class AssessStepUpChallengeDto
{
    /// <summary>How the code reached them - "Authenticator" or "Email". Drives the UI copy.</summary>
    public string Method { get; init; } = string.Empty;

    /// <summary>Masked address for email codes. Null for authenticator.</summary>
    public string? SentTo { get; init; }
}

/// <summary>
/// Extra identity confirmation for sensitive actions. A leaked session must not be enough to drain
/// the wallet or swing a payout to an attacker-controlled account.
/// </summary>
public class AssessStepUpService : IAssessStepUpService
{
    /// <summary>Short on purpose - a confirmation for this moment, not an access credential.</summary>
    public static readonly TimeSpan CodeLife = TimeSpan.FromMinutes(10);

    /// <summary>Wrong tries before a code is discarded and must be requested again.</summary>
    public const int MaxFailedAttempts = 5;

    /// <summary>
    /// Codes a person may be sent per hour. Bounds email spend and stops an inbox being flooded.
    /// </summary>
    public const int MaxCodesPerHour = 5;

    private readonly IApplicationDbContext _db;
    private readonly ITwoFactorService _twoFactor;
    private readonly IAssessAuthService _auth;
    private readonly IEmailSender? _email;

    public AssessStepUpService(IApplicationDbContext db, ITwoFactorService twoFactor, IAssessAuthService auth, IEmailSender? email = null)
    {
        _db = db;
        _twoFactor = twoFactor;
        _auth = auth;
        _email = email;
    }

    /// <summary>
    /// Ask for confirmation. Authenticator apps already prove the confirmation, so no code is
    /// generated at all - the app is the second factor. Everyone else gets a one-time code.
    /// </summary>
    public async Task<Result<AssessStepUpChallengeDto>> BeginAsync(
        Guid organizationId, Guid userId, AssessStepUpAction action, long amountMinor,
        SaveAssessPayoutAccountRequest? payout, CancellationToken cancellationToken = default)
    {
        var user = await _db.AssessOrgUsers.AsNoTracking().Include(u => u.Organization)
            .FirstOrDefaultAsync(u => u.Id == userId && u.OrganizationId == organizationId && u.IsActive, cancellationToken);
        if (user is null) return Result<AssessStepUpChallengeDto>.Failure("We could not find your account.");

        // The payload is hashed before the authenticator check so a missing payout account or
        // payout details fail the same way for every user.
        var (hash, error) = await PayloadHashAsync(organizationId, action, amountMinor, payout, cancellationToken);
        if (error is not null) return Result<AssessStepUpChallengeDto>.Failure(error);

        var account = await _auth.FindAccountForUserAsync(userId, cancellationToken);
        // With an authenticator on, nothing is stored and no rate limit applies; VerifyAsync
        // checks the app's current code instead.
        if (account is not null && (await _twoFactor.GetStatusAsync("renvovex.assess", account.Id, cancellationToken)).Enabled)
        {
            return Result<AssessStepUpChallengeDto>.Success(new AssessStepUpChallengeDto { Method = "Authenticator" });
        }

        var since = DateTimeOffset.UtcNow.AddHours(-1);
        // Counts every code this user created in the last hour across all organizations and
        // actions, including ones already used or discarded.
        var issued = await _db.AssessStepUpCodes.CountAsync(c => c.UserId == userId && c.CreatedAt >= since, cancellationToken);
        if (issued >= MaxCodesPerHour)
        {
            // Authenticator users never reach this - their app generates codes for free.
            return Result<AssessStepUpChallengeDto>.Failure("Too many codes have been sent. Please wait a while and try again.");
        }

        // Tidy up old/expired codes before issuing a new one.
        var stale = await _db.AssessStepUpCodes
            .Where(c => c.ExpiresAt < DateTimeOffset.UtcNow.AddHours(-1))
            .ToListAsync(cancellationToken);
        // Only removes codes that expired over an hour ago, so recently expired rows still count
        // toward the hourly limit.
        _db.AssessStepUpCodes.RemoveRange(stale);

        // Only the hash of the code is stored; the plain code exists just long enough to be
        // emailed.
        var code = SecureCodeGenerator.GenerateNumericCode(6);
        _db.AssessStepUpCodes.Add(new AssessStepUpCode
        {
            OrganizationId = organizationId,
            UserId = userId,
            Action = action,
            PayloadHash = hash,
            CodeHash = SecureCodeGenerator.Hash(code),
            ExpiresAt = DateTimeOffset.UtcNow.Add(CodeLife),
        });
        // Saved before sending, so a failed email still leaves a valid code and still counts
        // toward the hourly limit.
        await _db.SaveChangesAsync(cancellationToken);

        // Without an email sender the code is stored but never delivered, yet the caller is still
        // told it was emailed.
        if (_email is not null)
        {
            var html = AssessEmails.StepUpCodeHtml(user.Name, user.Organization.Name, Describe(action), code, (int)CodeLife.TotalMinutes);
            await _email.SendAsync(user.Email, user.Name, "Your Renvovex Assess confirmation code", html, cancellationToken);
        }

        return Result<AssessStepUpChallengeDto>.Success(new AssessStepUpChallengeDto { Method = "Email", SentTo = Mask(user.Email) });
    }

    /// <summary>One-time to verify. Returns success or a reason.</summary>
    public async Task<Result> VerifyAsync(
        Guid organizationId, Guid userId, AssessStepUpAction action, long amountMinor,
        SaveAssessPayoutAccountRequest? payout, string code, CancellationToken cancellationToken = default)
    {
        // Spaces are stripped so "123 456" matches; null or blank input fails before any lookup.
        var entered = code?.Trim().Replace(" ", string.Empty) ?? string.Empty;
        if (entered.Length == 0) return Result.Failure("Enter the confirmation code.");

        // Inactive or foreign users get the same message as a wrong code, so the response does not
        // reveal whether the account exists.
        if (!await _db.AssessOrgUsers.AsNoTracking().AnyAsync(u => u.Id == userId && u.OrganizationId == organizationId && u.IsActive, cancellationToken))
        {
            return Result.Failure("Invalid or expired code.");
        }

        var account = await _auth.FindAccountForUserAsync(userId, cancellationToken);
        if (account is not null && (await _twoFactor.GetStatusAsync("renvovex.assess", account.Id, cancellationToken)).Enabled)
        {
            // Authenticator users are checked only against their app; any stored email codes are
            // ignored and the payload is not bound.
            var totp = await _twoFactor.VerifyCurrentCodeAsync("renvovex.assess", account.Id, entered, cancellationToken);
            return totp.Succeeded ? Result.Success() : Result.Failure("Invalid or expired code.");
        }

        var (hash, error) = await PayloadHashAsync(organizationId, action, amountMinor, payout, cancellationToken);
        if (error is not null) return Result.Failure(error);

        // Only the newest unexpired code for this action is tried; an older code sent earlier no
        // longer works once a new one exists.
        var challenge = await _db.AssessStepUpCodes
            .Where(c => c.UserId == userId && c.OrganizationId == organizationId && c.Action == action && c.ExpiresAt > DateTimeOffset.UtcNow)
            .OrderByDescending(c => c.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);
        if (challenge is null) return Result.Failure("Invalid or expired code.");

        // A mismatched payload counts as a wrong try, the same as a wrong code.
        var matches = challenge.PayloadHash == hash &&
                      CryptographicOperations.FixedTimeEquals(
                          Encoding.UTF8.GetBytes(challenge.CodeHash),
                          Encoding.UTF8.GetBytes(SecureCodeGenerator.Hash(entered)));
        if (!matches)
        {
            // Count the miss, and discard the code once it has missed enough. Otherwise six digits
            // with no cap is a lottery ticket a determined attacker can simply run.
            challenge.FailedAttempts++;
            // With MaxFailedAttempts at 5, the fifth wrong try expires the code, so the person
            // must ask for a new one; it still counts toward the hourly limit.
            if (challenge.FailedAttempts >= MaxFailedAttempts) challenge.ExpiresAt = DateTimeOffset.UtcNow;
            await _db.SaveChangesAsync(cancellationToken);
            return Result.Failure("Invalid or expired code.");
        }

        // One use only. Expiring this user's challenges for the action also stops a code that was
        // confirmed once from being replayed against a second withdrawal.
        var all = await _db.AssessStepUpCodes
            .Where(c => c.UserId == userId && c.OrganizationId == organizationId && c.Action == action)
            .ToListAsync(cancellationToken);
        // Expires older codes for the action as well, so none of them can confirm a second
        // request; they still count toward the hourly limit until the tidy-up removes them.
        var now = DateTimeOffset.UtcNow;
        foreach (var used in all.Where(c => c.ExpiresAt > now)) used.ExpiresAt = now;
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Bind the confirmation to the exact action. A code minted for a 100 GHS withdrawal to one
    /// account must not confirm a different amount or a different payout destination.
    /// </summary>
    private async Task<(string? hash, string? error)> PayloadHashAsync(
        Guid organizationId, AssessStepUpAction action, long amountMinor,
        SaveAssessPayoutAccountRequest? payout, CancellationToken cancellationToken)
    {
        switch (action)
        {
            case AssessStepUpAction.Withdrawal:
                {
                    var existing = await _db.AssessPayoutAccounts.AsNoTracking()
                        .FirstOrDefaultAsync(a => a.OrganizationId == organizationId, cancellationToken);
                    if (existing is null) return (null, "Add a payout account first.");
                    // Uses the payout account stored at the time of asking, so changing the
                    // account between asking and confirming changes the hash and the code stops
                    // matching.
                    var basis = $"withdrawal|{amountMinor}|{Fingerprint(existing.Kind.ToString(), existing.BankCode, existing.AccountNumber)}";
                    return (Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(basis))), null);
                }
            default:
                {
                    if (payout is null) return (null, "Enter the payout details first.");
                    // Bank name and account name are trimmed and lower-cased, so changes in case
                    // or spacing alone still match, but any other edit does not.
                    var basis = $"payout|{Fingerprint(payout.Kind, payout.BankCode, payout.AccountNumber)}|{(payout.BankName ?? string.Empty).Trim().ToLowerInvariant()}|{(payout.AccountName ?? string.Empty).Trim().ToLowerInvariant()}";
                    return (Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(basis))), null);
                }
        }
    }

    /// <summary>
    /// Any kind other than "Bank" is treated as "momo". Separators and punctuation are dropped from
    /// the number, so "0123-456" and "0123456" give the same fingerprint.
    /// </summary>
    private static string Fingerprint(string kind, string? bankCode, string number) =>
        $"{(string.Equals(kind, "Bank", StringComparison.OrdinalIgnoreCase) ? "bank" : "momo")}:{(bankCode ?? string.Empty).Trim().ToLowerInvariant()}:{new string((number ?? string.Empty).Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant()}";

    private static string Describe(AssessStepUpAction action) => action switch
    {
        AssessStepUpAction.Withdrawal => "withdraw money from your wallet",
        _ => "change your payout account",
    };

    public static string Mask(string email)
    {
        var at = email.IndexOf('@');
        if (at <= 0) return "your email";
        // Only the local part is hidden; the domain is shown in full.
        return email[..1] + new string('*', Math.Min(3, at - 1)) + email[at..];
    }
}
