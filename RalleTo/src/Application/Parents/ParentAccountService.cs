/*
 * Loads a parent by id, then sets, changes or clears that parent's stored password hash and saves
 * the change. Each method returns a failure Result when no parent matches the id, before changing
 * anything. The password hasher creates and checks the hashes, and the database context saves
 * them.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Parents;

public class ParentAccountService : IParentAccountService
{
    private readonly IApplicationDbContext _db;
    private readonly Microsoft.AspNetCore.Identity.IPasswordHasher<Parent> _passwordHasher;

    public ParentAccountService(IApplicationDbContext db, Microsoft.AspNetCore.Identity.IPasswordHasher<Parent> passwordHasher)
    {
        _db = db;
        _passwordHasher = passwordHasher;
    }

    public async Task<Result> SetPasswordAsync(Guid parentId, string newPassword, CancellationToken cancellationToken = default)
    {
        var parent = await _db.Parents.FirstOrDefaultAsync(p => p.Id == parentId, cancellationToken);
        if (parent is null)
            return Result.Failure("Account not found.");

        // This overwrites any existing hash without asking for the current password, and it turns
        // password login on in the same save.
        parent.PasswordHash = _passwordHasher.HashPassword(parent, newPassword);
        parent.IsPasswordEnabled = true;
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    public async Task<Result> ChangePasswordAsync(Guid parentId, string currentPassword, string newPassword, CancellationToken cancellationToken = default)
    {
        var parent = await _db.Parents.FirstOrDefaultAsync(p => p.Id == parentId, cancellationToken);
        if (parent is null)
            return Result.Failure("Account not found.");

        // A parent with no hash is treated as a failed check, so this method cannot set a first
        // password; SetPasswordAsync does that. Only Failed is rejected, so a result that asks for
        // a rehash still counts as a match.
        var verification = parent.PasswordHash is null
            ? Microsoft.AspNetCore.Identity.PasswordVerificationResult.Failed
            : _passwordHasher.VerifyHashedPassword(parent, parent.PasswordHash, currentPassword);

        if (verification == Microsoft.AspNetCore.Identity.PasswordVerificationResult.Failed)
            return Result.Failure("Current password is incorrect.");

        // IsPasswordEnabled is left as it is here.
        parent.PasswordHash = _passwordHasher.HashPassword(parent, newPassword);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    public async Task<Result> DisablePasswordLoginAsync(Guid parentId, CancellationToken cancellationToken = default)
    {
        var parent = await _db.Parents.FirstOrDefaultAsync(p => p.Id == parentId, cancellationToken);
        if (parent is null)
            return Result.Failure("Account not found.");

        parent.IsPasswordEnabled = false;
        // After the hash is cleared, ChangePasswordAsync fails for this parent until
        // SetPasswordAsync is called again.
        parent.PasswordHash = null;
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
