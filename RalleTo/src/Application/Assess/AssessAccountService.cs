/*
 * Lets a signed-in Assess user read and edit their own profile and change their login email in two
 * steps. GetAsync and UpdateAsync load the user row, look up the organisation's country for phone
 * normalisation and the result, and build the DTO through Map. RequestEmailChangeAsync checks the
 * current password, replaces any pending request for the account with one holding a hashed
 * six-digit code, and mails the code to the new address. ConfirmEmailChangeAsync must follow it:
 * it checks the code, copies the new email onto the account and every profile row of that account,
 * and notifies the old address.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using EvvoRix.Email;
using System.Text.RegularExpressions;

namespace RalleTo.Application.Assess;

/// <summary>
/// Renvovex Assess account settings, change profile, request/verify email codes:
/// a code mailed to the new address, short expiry, small try count.
/// The logged-in user is passed in by the caller.
/// </summary>
public partial class AssessAccountService : IAssessAccountService
{
    /// <summary>
    /// Counted per pending request: wrong codes one to four only raise the counter, and the fifth
    /// deletes the request, so a new code is needed.
    /// </summary>
    private const int MaxFailedAttempts = 5;
    /// <summary>
    /// Stored as an absolute ExpiresAt when the code is made; confirmation rejects it once the
    /// current UTC time has passed that moment.
    /// </summary>
    private static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(15);

    [GeneratedRegex("^[^@\\s]+@[^@\\s]+\\.[^@\\s]+$")]
    private static partial Regex EmailShape();

    private readonly RalleTo.Application.Common.IApplicationDbContext _db;
    private readonly IPasswordHasher<AssessOrgUser> _hasher;
    private readonly IEmailSender _email;

    public AssessAccountService(
        RalleTo.Application.Common.IApplicationDbContext db,
        IPasswordHasher<AssessOrgUser> hasher,
        IEmailSender email)
    {
        _db = db;
        _hasher = hasher;
        _email = email;
    }

    public async Task<AssessAccountDto?> GetAsync(Guid userId, CancellationToken cancellationToken = default)
    {
        // Read-only query with Account included, so Map can read CodeLoginEnabled.
        var user = await _db.AssessOrgUsers
            .AsNoTracking()
            .Include(u => u.Account)
            .FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        if (user == null) return null;
        var country = await CountryAsync(user.OrganizationId, cancellationToken);
        return Map(user, country);
    }

    public async Task<Result<AssessAccountDto>> UpdateAsync(
        Guid userId, UpdateAssessAccountRequest request, CancellationToken cancellationToken = default)
    {
        // Tracked load, so the field changes below are written by SaveChangesAsync.
        var user = await _db.AssessOrgUsers.FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        if (user == null) return Result<AssessAccountDto>.Failure("Account not found.");

        // Linked to a school account: the school owns name/phone, so it is read only here.
        if (user.SchoolUserId != null)
            return Result<AssessAccountDto>.Failure("Your details come from your school account. Change them on the school desk.");

        // Length is checked after trimming, so a name of only spaces counts as empty; 1 to 200
        // characters are accepted.
        var name = request.Name.Trim();
        if (name.Length == 0 || name.Length > 200)
            return Result<AssessAccountDto>.Failure("Enter your name, up to 200 characters.");

        var country = await CountryAsync(user.OrganizationId, cancellationToken);
        // The country picks the rules Normalise applies to the phone input.
        var (phone, phoneError) = AssessPhone.Normalise(country, request.Phone);
        // A Normalise error only fails the call when the user typed something; for blank input,
        // whatever Normalise returned is stored.
        if (phoneError != null && !string.IsNullOrWhiteSpace(request.Phone))
            return Result<AssessAccountDto>.Failure(phoneError);
        // Phone numbers must be unique within one organisation; the user's own row is excluded so
        // keeping the same number passes.
        if (phone != null && await _db.AssessOrgUsers
                .AnyAsync(u => u.OrganizationId == user.OrganizationId && u.Id != user.Id && u.Phone == phone, cancellationToken))
            return Result<AssessAccountDto>.Failure("Someone else in your organisation already uses that phone number.");

        user.Name = name;
        user.Phone = phone;
        user.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return Result<AssessAccountDto>.Success(Map(user, country));
    }

    private static AssessAccountDto Map(AssessOrgUser user, string country) => new()
    {
        Name = user.Name,
        Email = user.Email,
        Phone = user.Phone,
        Role = user.Role.ToString(),
        Country = country,
        SchoolLinked = user.SchoolUserId is not null,
        LastLoginAt = user.LastLoginAt,
        CodeLoginEnabled = user.Account?.CodeLoginEnabled ?? false,
    };

    /// <summary>
    /// Falls back to "GH" when the organisation row is missing or has no country.
    /// </summary>
    private async Task<string> CountryAsync(Guid organizationId, CancellationToken cancellationToken)
    {
        return await _db.AssessOrganizations
            .AsNoTracking()
            .Where(o => o.Id == organizationId)
            .Select(o => o.Country)
            .FirstOrDefaultAsync(cancellationToken) ?? "GH";
    }

    public async Task<Result> RequestEmailChangeAsync(
        Guid userId, RequestAssessEmailChangeRequest request, CancellationToken cancellationToken = default)
    {
        // Account is needed for its password hash and Id; a missing Account is treated like a
        // school-linked user.
        var user = await _db.AssessOrgUsers.Include(u => u.Account)
            .FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        if (user == null) return Result.Failure("Account not found.");
        // School-linked accounts have no login account of their own: the school owns that too.
        if (user.SchoolUserId != null || user.Account == null)
            return Result.Failure("Your email comes from your school account. Change it on the school desk.");

        // Trimmed and lower-cased before the 256-character limit, the shape check and the
        // comparison with the current email.
        var next = request.NewEmail.Trim().ToLowerInvariant();
        if (next.Length > 256 || !EmailShape().IsMatch(next)) return Result.Failure("Enter a valid email address.");
        if (next == user.Email) return Result.Failure("That is already your email.");

        // Proof: the current password.
        if (_hasher.VerifyHashedPassword(null!, user.Account.PasswordHash, request.CurrentPassword)
            == PasswordVerificationResult.Failed)
            return Result.Failure("Your current password is not right.");

        // Checked here to fail early, and again at confirmation, since the address can be taken in
        // between.
        if (await IsEmailTakenAsync(user.Account.Id, next, cancellationToken))
            return Result.Failure("That email already belongs to another Renvovex Assess account.");

        var accountId = user.Account.Id;
        // Deleting older requests first leaves one pending request per account, which confirmation
        // finds with a single lookup and which makes any earlier code useless.
        var existing = await _db.AssessEmailChangeRequests.Where(r => r.AccountId == accountId).ToListAsync(cancellationToken);
        _db.AssessEmailChangeRequests.RemoveRange(existing);

        // Only the hash of the code is stored; the plain code exists only in the email.
        var code = SecureCodeGenerator.GenerateNumericCode(6);
        _db.AssessEmailChangeRequests.Add(new AssessEmailChangeRequest
        {
            AccountId = accountId,
            NewEmail = next,
            CodeHash = SecureCodeGenerator.Hash(code),
            ExpiresAt = DateTimeOffset.UtcNow.Add(CodeLifetime),
        });
        // The request is saved before the mail goes out, so a failed send leaves the stored
        // request in place.
        await _db.SaveChangesAsync(cancellationToken);

        await _email.SendAsync(next, user.Name, "Confirm your new Renvovex Assess email",
            AssessEmails.EmailChangeCodeHtml(user.Name, code), cancellationToken);
        return Result.Success();
    }

    public async Task<Result<AssessAccountDto>> ConfirmEmailChangeAsync(
        Guid userId, string code, CancellationToken cancellationToken = default)
    {
        var user = await _db.AssessOrgUsers.Include(u => u.Account)
            .FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        // A user without an AccountId gets no pending request and falls into the expired branch
        // below.
        var pending = user?.AccountId is Guid accountId
            ? await _db.AssessEmailChangeRequests.FirstOrDefaultAsync(r => r.AccountId == accountId, cancellationToken)
            : null;
        // Missing user, missing request and expired request all give the same message.
        if (user?.Account == null || pending == null || pending.ExpiresAt < DateTimeOffset.UtcNow)
            return Result<AssessAccountDto>.Failure("That code has expired. Ask for a new one.");

        // The submitted code is trimmed and hashed the same way as when it was stored, then the
        // two hashes are compared.
        if (pending.CodeHash != SecureCodeGenerator.Hash(code.Trim()))
        {
            pending.FailedAttempts++;
            if (pending.FailedAttempts >= MaxFailedAttempts)
            {
                _db.AssessEmailChangeRequests.Remove(pending);
                await _db.SaveChangesAsync(cancellationToken);
                return Result<AssessAccountDto>.Failure("Too many wrong codes. Ask for a new one.");
            }
            await _db.SaveChangesAsync(cancellationToken);
            return Result<AssessAccountDto>.Failure("That code is not right.");
        }

        if (await IsEmailTakenAsync(user.Account.Id, pending.NewEmail, cancellationToken))
        {
            _db.AssessEmailChangeRequests.Remove(pending);
            await _db.SaveChangesAsync(cancellationToken);
            return Result<AssessAccountDto>.Failure("That email was just taken by another account.");
        }

        // Captured first because the loop below also overwrites this tracked user's own Email.
        var oldEmail = user.Email;
        user.Account.Email = pending.NewEmail;
        user.Account.UpdatedAt = DateTimeOffset.UtcNow;

        // Every profile row of this account moves with the email.
        var mirrors = await _db.AssessOrgUsers.Where(u => u.AccountId == user.Account.Id).ToListAsync(cancellationToken);
        // The loaded rows include the current user's row, so user.Email holds the new address
        // after this loop.
        foreach (var row in mirrors)
        {
            row.Email = pending.NewEmail;
            row.UpdatedAt = DateTimeOffset.UtcNow;
        }
        // Removing the request in the same save as the email change means the code cannot be used
        // twice.
        _db.AssessEmailChangeRequests.Remove(pending);
        await _db.SaveChangesAsync(cancellationToken);

        // Sent to the old address, with the new address (now in user.Email) in the body.
        await _email.SendAsync(oldEmail, user.Name, "Your Renvovex Assess email was changed",
            AssessEmails.EmailChangedNoticeHtml(user.Name, user.Email), cancellationToken);
        return Result<AssessAccountDto>.Success(Map(user, await CountryAsync(user.OrganizationId, cancellationToken)));
    }

    /// <summary>
    /// True if another account already has the email, or if a profile row of another account uses
    /// it in any organisation this account belongs to; orgIds stays a query and is used as a
    /// subquery in the second check.
    /// </summary>
    private async Task<bool> IsEmailTakenAsync(Guid accountId, string email, CancellationToken cancellationToken)
    {
        if (await _db.AssessAccounts.AnyAsync(a => a.Email == email && a.Id != accountId, cancellationToken)) return true;
        var orgIds = _db.AssessOrgUsers.Where(u => u.AccountId == accountId).Select(u => u.OrganizationId);
        return await _db.AssessOrgUsers.AnyAsync(
            u => u.Email == email && u.AccountId != accountId && orgIds.Contains(u.OrganizationId),
            cancellationToken);
    }
}
