/*
 * Holds queries and cleanup for global login accounts that can belong to many organization
 * memberships, plus request and response shapes for account profile and email change.
 * SignInMemberships returns a deferred query of the memberships allowed to sign in for one
 * account. RemoveOrphansAsync takes account ids whose memberships were removed, keeps those still
 * referenced, and deletes the rest with their login codes, reset and email-change requests and org
 * selections.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public static class AssessAccounts
{
    /// <summary>Org memberships that may sign in with email + password (teachers, not student roster users).</summary>
    public static IQueryable<AssessOrgUser> SignInMemberships(IApplicationDbContext db, Guid accountId) =>
        db.AssessOrgUsers.Where(u =>
            u.AccountId == accountId &&
            u.SchoolUserId == null &&
            u.IsActive &&
            u.Organization.Status == AssessOrganizationStatus.Approved);

    /// <summary>After removing a membership, delete the global account if no orgs remain.</summary>
    public static async Task RemoveOrphansAsync(
        IApplicationDbContext db,
        IReadOnlyCollection<Guid> accountIds,
        CancellationToken cancellationToken)
    {
        // An empty list returns before any query runs or any change is saved.
        if (accountIds.Count == 0)
            return;

        // Any membership keeps an account, including inactive ones, student-linked ones or those
        // in unapproved organizations, which is broader than the sign-in filter.
        var stillUsed = await db.AssessOrgUsers
            .Where(u => u.AccountId != null && accountIds.Contains(u.AccountId.Value))
            .Select(u => u.AccountId!.Value)
            .Distinct()
            .ToListAsync(cancellationToken);

        // Except also removes duplicates, so ids a, a, b with b still used leaves only a.
        var orphans = accountIds.Except(stillUsed).ToList();
        if (orphans.Count == 0)
            return;

        // Dependent rows are marked for removal before the accounts themselves, and everything
        // stays pending until the single save.
        var codes = await db.AssessLoginCodes
            .Where(c => orphans.Contains(c.AccountId))
            .ToListAsync(cancellationToken);
        db.AssessLoginCodes.RemoveRange(codes);

        var resets = await db.AssessPasswordResetRequests
            .Where(c => orphans.Contains(c.AccountId))
            .ToListAsync(cancellationToken);
        db.AssessPasswordResetRequests.RemoveRange(resets);

        var emailChanges = await db.AssessEmailChangeRequests
            .Where(c => orphans.Contains(c.AccountId))
            .ToListAsync(cancellationToken);
        db.AssessEmailChangeRequests.RemoveRange(emailChanges);

        var selections = await db.AssessOrgSelections
            .Where(c => orphans.Contains(c.AccountId))
            .ToListAsync(cancellationToken);
        db.AssessOrgSelections.RemoveRange(selections);

        var accounts = await db.AssessAccounts
            .Where(a => orphans.Contains(a.Id))
            .ToListAsync(cancellationToken);
        db.AssessAccounts.RemoveRange(accounts);

        // One save commits all removals together; the early returns skip saving entirely.
        await db.SaveChangesAsync(cancellationToken);
    }
}

public class AssessAccountDto
{
    public string Name { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string? Phone { get; init; }
    public string Role { get; init; } = string.Empty;
    /// <summary>
    /// Country is GH when the creator sets no other value.
    /// </summary>
    public string Country { get; init; } = "GH";
    public bool SchoolLinked { get; init; }
    public DateTimeOffset? LastLoginAt { get; init; }
    public bool CodeLoginEnabled { get; init; }
}

public class UpdateAssessAccountRequest
{
    public string Name { get; init; } = string.Empty;
    public string? Phone { get; init; }
}

public class RequestAssessEmailChangeRequest
{
    public string NewEmail { get; init; } = string.Empty;
    /// <summary>
    /// The current password travels with the new address, so the change request can be checked
    /// against it.
    /// </summary>
    public string CurrentPassword { get; init; } = string.Empty;
}

public class ConfirmAssessEmailChangeRequest
{
    /// <summary>
    /// Carries the code that confirms a pending email change.
    /// </summary>
    public string Code { get; init; } = string.Empty;
}
