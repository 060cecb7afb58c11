using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using ZenbeZo.Core.Data;
using ZenbeZo.Core.Security;

namespace ZenbeZo.Core.Setup;

/// <summary>The person who signed in and their Lite account.</summary>
public sealed record LoginResult(SchoolUser User, LiteUser Account);

/// <summary>
/// Signing in with a username and password. Five wrong passwords in a row lock the account for
/// fifteen minutes.
/// </summary>
public sealed class LoginService(int passwordIterations = 600_000)
{
    private const int MaxFailedAttempts = 5;

    private static readonly TimeSpan LockoutDuration = TimeSpan.FromMinutes(15);

    private const string WrongDetails = "The username or password is not right.";

    // An unknown username costs the same hashing time as a known one.
    private readonly Lazy<string> _unknownUserHash = new(() => PasswordHasher.Hash(Guid.NewGuid().ToString(), passwordIterations));

    public async Task<Result<LoginResult>> SignInAsync(LiteDbContext db, string? username, string? password, DateTimeOffset now,
        CancellationToken cancellationToken = default)
    {
        var key = FirstRunService.NormalizeUsername(username);
        var account = await db.LiteUsers.Include(u => u.SchoolUser)
            .FirstOrDefaultAsync(u => u.UsernameKey == key, cancellationToken);

        if (account?.SchoolUser is null)
        {
            PasswordHasher.Verify(_unknownUserHash.Value, password);
            return Result<LoginResult>.Failure(WrongDetails);
        }

        if (account.LockedUntil is { } until && until > now)
        {
            var minutes = Math.Max(1, (int)Math.Ceiling((until - now).TotalMinutes));
            return Result<LoginResult>.Failure($"Too many wrong passwords. Try again in {minutes} minute{(minutes == 1 ? "" : "s")}.");
        }

        if (!PasswordHasher.Verify(account.SchoolUser.PasswordHash, password))
        {
            account.FailedAttempts++;
            if (account.FailedAttempts >= MaxFailedAttempts)
            {
                account.FailedAttempts = 0;
                account.LockedUntil = now + LockoutDuration;
            }

            await db.SaveChangesAsync(cancellationToken);
            return Result<LoginResult>.Failure(WrongDetails);
        }

        // Checked after the password, so a wrong guess cannot tell whether an account is switched off.
        if (!account.SchoolUser.IsActive)
        {
            return Result<LoginResult>.Failure("This account is switched off. Ask an Owner to switch it on.");
        }

        account.FailedAttempts = 0;
        account.LockedUntil = null;
        account.LastLoginAt = now;
        await db.SaveChangesAsync(cancellationToken);

        return Result<LoginResult>.Success(new LoginResult(account.SchoolUser, account));
    }
}
