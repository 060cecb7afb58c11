/*
 * Manages the staff of an approved, non-school organisation: listing members, inviting them,
 * changing role and active status, resetting passwords and two-factor, and removing them. Each
 * changing method first calls LoadManageableAsync. It then loads the member through FindAsync,
 * scoped to the organisation, and applies an owner-only guard through ActorRoleAsync. Some methods
 * also apply a last-active-admin guard. Session removals from EndSessionsAsync are only staged on
 * the context, so each caller saves afterwards to persist them together with its other changes.
 * Login accounts are matched by normalised email and can be shared across organisations. Sign-in
 * details go out by email, with an optional SMS, only after the save.
 */
using System.Security.Claims;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Application.TwoFactor;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Assess;

/// <summary>Staff management for an Assess organisation.</summary>
public class AssessTeamService(IApplicationDbContext db, IEmailSender email, IPlatformSmsService sms, IPasswordHasher<AssessOrgUser> hasher, IConfiguration config, ITwoFactorService twoFactor) : IAssessTeamService
{
    /// <summary>
    /// Builds the member DTO that the changing methods return by compiling it and running it in
    /// memory on a tracked entity. The Account navigation must therefore already be loaded for
    /// InvitePending to be right. The two-factor flags are not set here, so they keep their
    /// defaults; only ListAsync computes them.
    /// </summary>
    private static readonly Expression<Func<AssessOrgUser, AssessTeamMemberDto>> Projection = u => new AssessTeamMemberDto
    {
        Id = u.Id,
        Name = u.Name,
        Email = u.Email,
        Phone = u.Phone,
        Role = u.Role.ToString(),
        IsActive = u.IsActive,
        SchoolLinked = u.SchoolUserId != null,
        InvitePending = u.Account != null && u.Account.PasswordChangeRequired,
        LastLoginAt = u.LastLoginAt,
        TwoFactorManageable = u.AccountId != null
    };

    /// <summary>
    /// Loads an approved organisation together with its plan, so a change can be checked against the plan's staff allowance.
    /// </summary>
    private async Task<(AssessOrganization? Organization, string? Error)> LoadManageableAsync(Guid organizationId, CancellationToken cancellationToken)
    {
        // The organisation is read without tracking because callers use it only for checks, the
        // plan allowance and its name.
        var organization = await db.AssessOrganizations.AsNoTracking()
            .Include(o => o.AssessPlan)
            .FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);

        // A missing organisation and one that is not approved give the same message, so a caller
        // cannot tell them apart.
        if (organization is null || organization.Status != AssessOrganizationStatus.Approved)
            return (null, "Organisation not found.");
        // A school-linked organisation is refused for every change, because its people are handled
        // on the school side.
        if (organization.SchoolId is not null)
            return (null, "Your school's people are managed on your school desk, under Users & Permissions.");

        // On success the organisation is never null, which is why callers use organization! once
        // the error is null.
        return (organization, null);
    }

    public async Task<AssessTeamListDto> ListAsync(Guid organizationId, CancellationToken cancellationToken = default)
    {
        // ListAsync does not go through LoadManageableAsync, so it lists members for any id. When
        // the organisation is missing, CanManage is false and MaxStaffUsers is null.
        var organization = await db.AssessOrganizations.AsNoTracking()
            .Include(o => o.AssessPlan)
            .FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);

        // The two-factor flags are correlated subqueries per member. OwnerId is cast to Guid? to
        // compare with the nullable AccountId, so a member with no account gets false for both.
        var members = await db.AssessOrgUsers.AsNoTracking()
            .Where(u => u.OrganizationId == organizationId)
            .OrderBy(u => u.Name)
            .Select(u => new AssessTeamMemberDto
            {
                Id = u.Id,
                Name = u.Name,
                Email = u.Email,
                Phone = u.Phone,
                Role = u.Role.ToString(),
                IsActive = u.IsActive,
                SchoolLinked = u.SchoolUserId != null,
                InvitePending = u.Account != null && u.Account.PasswordChangeRequired,
                LastLoginAt = u.LastLoginAt,
                TwoFactorManageable = u.AccountId != null,
                TwoFactorEnabled = db.TwoFactorCredentials.Any(c => c.Scheme == "renvovex.assess"
                    && (Guid?)c.OwnerId == u.AccountId && c.Enabled),
                TwoFactorRequired = db.TwoFactorCredentials.Any(c => c.Scheme == "renvovex.assess"
                    && (Guid?)c.OwnerId == u.AccountId && c.Required)
            })
            .ToListAsync(cancellationToken);

        // CanManage checks only that the organisation exists and has no school link; approval
        // status is not consulted here.
        return new AssessTeamListDto
        {
            Members = members,
            CanManage = organization is not null && organization.SchoolId == null,
            MaxStaffUsers = organization is null ? null : AssessEntitlements.From(organization, organization.AssessPlan).MaxStaffUsers
        };
    }

    public async Task<Result<AssessTeamMemberDto>> InviteAsync(
        Guid organizationId,
        InviteAssessStaffRequest request,
        CancellationToken cancellationToken = default)
    {
        var (organization, error) = await LoadManageableAsync(organizationId, cancellationToken);
        if (error is not null)
            return Result<AssessTeamMemberDto>.Failure(error);

        var email = request.Email.Trim().ToLowerInvariant();

        // Uniqueness is per organisation: the same email on another organisation's team does not
        // block the invite.
        if (await db.AssessOrgUsers.AnyAsync(u => u.OrganizationId == organizationId && u.Email == email, cancellationToken))
            return Result<AssessTeamMemberDto>.Failure("That email is already on your team.");

        // The plan caps how many people an organisation can have. Deactivated members do not count.
        var maxStaff = AssessEntitlements.From(organization!, organization!.AssessPlan).MaxStaffUsers;
        // A null MaxStaffUsers means the plan sets no cap. With a limit of 3, three active members
        // block the invite even if more are inactive, while two active and five inactive let it
        // through.
        if (maxStaff is { } limit)
        {
            var active = await db.AssessOrgUsers.CountAsync(u => u.OrganizationId == organizationId && u.IsActive, cancellationToken);
            if (active >= limit)
                return Result<AssessTeamMemberDto>.Failure($"Your plan allows {limit} staff {(limit == 1 ? "user" : "users")}. Upgrade your plan to add more people.");
        }

        // Normalise returns either a phone or an error, depending on the organisation's country.
        var (phone, phoneError) = AssessPhone.Normalise(organization!.Country, request.Phone);
        // An error is ignored when no phone was typed, which keeps the phone optional. The
        // duplicate check below runs only if a phone came back.
        if (phoneError is not null && !string.IsNullOrWhiteSpace(request.Phone))
            return Result<AssessTeamMemberDto>.Failure(phoneError);

        // Phone numbers must also be unique within the team.
        if (phone is not null
            && await db.AssessOrgUsers.AnyAsync(u => u.OrganizationId == organizationId && u.Phone == phone, cancellationToken))
        {
            return Result<AssessTeamMemberDto>.Failure("Someone on your team already uses that phone number.");
        }

        // People sign in by email alone, so one account can belong to several organisations with a single password.
        var account = await db.AssessAccounts.FirstOrDefaultAsync(a => a.Email == email, cancellationToken);
        // This stays null when the email already has an account. SendCredentialsAsync uses that
        // null to send the added-to-organisation email instead of one with a password.
        string? temporaryPassword = null;

        if (account is null)
        {
            // New accounts get a 10-character temporary password. PasswordChangeRequired forces a
            // change at first sign-in, and it is also what marks the member as InvitePending.
            temporaryPassword = SecureCodeGenerator.GeneratePassword(10);
            account = new AssessAccount
            {
                Email = email,
                PasswordHash = hasher.HashPassword(null!, temporaryPassword),
                PasswordChangeRequired = true
            };
            db.AssessAccounts.Add(account);
        }

        // Both AccountId and the Account navigation are set, so the compiled projection can read
        // Account without a reload. Enum.Parse throws on a role name it does not recognise rather
        // than returning a failure.
        var user = new AssessOrgUser
        {
            OrganizationId = organizationId,
            AccountId = account.Id,
            Account = account,
            Email = email,
            Name = request.Name.Trim(),
            Phone = phone,
            Role = Enum.Parse<AssessOrgRole>(request.Role)
        };

        db.AssessOrgUsers.Add(user);
        // One save covers the new account and the membership. The credentials are sent only after
        // it succeeds.
        await db.SaveChangesAsync(cancellationToken);
        await SendCredentialsAsync(organization.Name, user, temporaryPassword, invited: true, cancellationToken);

        return Result<AssessTeamMemberDto>.Success(Projection.Compile()(user));
    }

    public async Task<Result<AssessTeamMemberDto>> UpdateAsync(
        Guid organizationId,
        Guid actingUserId,
        Guid memberId,
        UpdateAssessStaffRequest request,
        CancellationToken cancellationToken = default)
    {
        var (organization, error) = await LoadManageableAsync(organizationId, cancellationToken);
        if (error is not null)
            return Result<AssessTeamMemberDto>.Failure(error);

        // FindAsync returns a tracked entity, so the assignments below are persisted by the later
        // save.
        var member = await FindAsync(organizationId, memberId, cancellationToken);
        if (member is null)
            return Result<AssessTeamMemberDto>.Failure("Person not found.");

        // Anyone with ManageStaff can change the people below them, but only the owner may change an owner. Without that
        // rule a plain admin could demote the owner, hand themselves the title, or lock them out.
        var actorRole = await ActorRoleAsync(organizationId, actingUserId, cancellationToken);
        // ActorRoleAsync gives null when the actor is not on this team, and null is treated as not
        // the owner.
        if (member.Role == AssessOrgRole.Owner && actorRole != AssessOrgRole.Owner)
            return Result<AssessTeamMemberDto>.Failure("Only the owner can change the owner's access.");

        // The owner keeps their role whatever was asked for.
        var role = member.Role == AssessOrgRole.Owner ? AssessOrgRole.Owner : Enum.Parse<AssessOrgRole>(request.Role);

        // Likewise only the owner may hand the owner role to someone else.
        if (role == AssessOrgRole.Owner && member.Role != AssessOrgRole.Owner && actorRole != AssessOrgRole.Owner)
            return Result<AssessTeamMemberDto>.Failure("Only the owner can make someone an owner.");

        // Lock-out guards: nobody may deactivate themselves or take away the last active admin.
        if (memberId == actingUserId && !request.IsActive)
            return Result<AssessTeamMemberDto>.Failure("You cannot deactivate your own account.");

        // The member stops counting as an active admin when they are currently active and
        // admin-level and are being deactivated or moved to a non-admin role. An already-inactive
        // admin never counts, so changing them passes this guard.
        var losingAdmin = member.IsActive && member.Role.IsAdminLevel()
            && (!request.IsActive || !role.IsAdminLevel());

        // The check looks for some other active Admin or Owner, excluding the member being
        // changed.
        if (losingAdmin && !await AnotherActiveAdminExistsAsync(organizationId, memberId, cancellationToken))
            return Result<AssessTeamMemberDto>.Failure("At least one active admin must remain.");

        // Reactivating a member must not push the organisation back over its plan's staff allowance. (Updating someone who was
        // already active never changes the count, so it is always let through.)
        if (!member.IsActive && request.IsActive)
        {
            // Only a reactivation can raise the active count. The member is still inactive in this
            // count, so with a limit of 5 and five others active the request is refused.
            var maxStaff = AssessEntitlements.From(organization!, organization!.AssessPlan).MaxStaffUsers;
            if (maxStaff is { } limit
                && await db.AssessOrgUsers.CountAsync(u => u.OrganizationId == organizationId && u.IsActive, cancellationToken) >= limit)
            {
                return Result<AssessTeamMemberDto>.Failure($"Your plan allows {limit} staff {(limit == 1 ? "user" : "users")}. Upgrade your plan to add more people.");
            }
        }

        member.Role = role;
        member.IsActive = request.IsActive;
        // UpdatedAt is set even when the role and status are unchanged.
        member.UpdatedAt = DateTimeOffset.UtcNow;

        // Deactivation ends their sessions too — otherwise a removed admin keeps working until their session expires.
        if (!request.IsActive)
            await EndSessionsAsync(member.Id, cancellationToken);

        // This single save persists the role, the status and any staged session removals together.
        await db.SaveChangesAsync(cancellationToken);
        return Result<AssessTeamMemberDto>.Success(Projection.Compile()(member));
    }

    public async Task<Result> ResetPasswordAsync(
        Guid organizationId,
        Guid actingUserId,
        Guid memberId,
        CancellationToken cancellationToken = default)
    {
        var (organization, error) = await LoadManageableAsync(organizationId, cancellationToken);
        if (error is not null)
            return Result.Failure(error);

        var member = await FindAsync(organizationId, memberId, cancellationToken);
        if (member is null)
            return Result.Failure("Person not found.");

        // People change their own password on a separate page.
        if (memberId == actingUserId)
            return Result.Failure("Use Change password to change your own password.");

        // Only the owner may reset the owner's password (see UpdateAsync).
        if (member.Role == AssessOrgRole.Owner
            && await ActorRoleAsync(organizationId, actingUserId, cancellationToken) != AssessOrgRole.Owner)
            return Result.Failure("Only the owner can reset the owner's password.");

        // The account is tracked so the new hash is saved. A member without an AccountId has no
        // password kept here.
        var account = member.AccountId is { } id
            ? await db.AssessAccounts.FirstOrDefaultAsync(a => a.Id == id, cancellationToken)
            : null;

        if (account is null)
            return Result.Failure("This person signs in another way, so their password cannot be reset here.");

        // The account is shared with any other organisation the same person belongs to. Giving them a different password would
        // lock them out of their other organisation, so a shared account has to sort it out themselves with "forgot password".
        if (await db.AssessOrgUsers.AnyAsync(u => u.AccountId == account.Id && u.Id != member.Id, cancellationToken))
            return Result.Failure("This person is also on other organisations' teams, so you cannot reset their password. They can use Forgot password on the sign-in page.");

        // The new password is emailed in plain text below, and PasswordChangeRequired makes them
        // replace it at next sign-in.
        var password = SecureCodeGenerator.GeneratePassword(10);
        account.PasswordHash = hasher.HashPassword(null!, password);
        account.PasswordChangeRequired = true;
        account.UpdatedAt = DateTimeOffset.UtcNow;

        // Their existing sessions are ended, so the old password leaves nothing signed in behind.
        await EndSessionsAsync(member.Id, cancellationToken);
        // This save persists the password change and the session deletions staged just above.
        await db.SaveChangesAsync(cancellationToken);

        // Mail is sent only after the save, so a failed save never sends a password that does not
        // work.
        await SendCredentialsAsync(organization!.Name, member, password, invited: false, cancellationToken);
        return Result.Success();
    }

    /// <summary>The acting user's role in the organisation, or null when they are not on its team.</summary>
    private async Task<AssessOrgRole?> ActorRoleAsync(Guid organizationId, Guid actingUserId, CancellationToken cancellationToken) =>
        await db.AssessOrgUsers.AsNoTracking()
            .Where(u => u.Id == actingUserId && u.OrganizationId == organizationId)
            .Select(u => (AssessOrgRole?)u.Role)
            .FirstOrDefaultAsync(cancellationToken);

    public async Task<Result> SetTwoFactorRequiredAsync(
        Guid organizationId,
        Guid actingUserId,
        Guid memberId,
        bool required,
        CancellationToken cancellationToken = default)
    {
        // The organisation is loaded only for its checks, so the result is discarded.
        var (_, error) = await LoadManageableAsync(organizationId, cancellationToken);
        if (error is not null)
            return Result.Failure(error);

        var member = await FindAsync(organizationId, memberId, cancellationToken);
        if (member is null)
            return Result.Failure("Person not found.");

        if (member.Role == AssessOrgRole.Owner
            && await ActorRoleAsync(organizationId, actingUserId, cancellationToken) != AssessOrgRole.Owner)
            return Result.Failure("Only the owner can change the owner's security.");

        // Without an AccountId there are no credentials under this scheme to change.
        if (member.AccountId is not { } accountId)
            return Result.Failure("This person signs in through their school desk, so their two-factor is managed there.");

        // The flag is set through the two-factor service under the same scheme string as the
        // sessions. This method makes no save of its own.
        await twoFactor.SetRequiredAsync("renvovex.assess", accountId, required, cancellationToken);
        return Result.Success();
    }

    public async Task<Result> ResetTwoFactorAsync(
        Guid organizationId,
        Guid actingUserId,
        Guid memberId,
        CancellationToken cancellationToken = default)
    {
        var (_, error) = await LoadManageableAsync(organizationId, cancellationToken);
        if (error is not null)
            return Result.Failure(error);

        var member = await FindAsync(organizationId, memberId, cancellationToken);
        if (member is null)
            return Result.Failure("Person not found.");

        if (memberId == actingUserId)
            return Result.Failure("Use the Security page to manage your own two-factor.");

        if (member.Role == AssessOrgRole.Owner
            && await ActorRoleAsync(organizationId, actingUserId, cancellationToken) != AssessOrgRole.Owner)
            return Result.Failure("Only the owner can reset the owner's two-factor.");

        if (member.AccountId is not { } accountId)
            return Result.Failure("This person signs in through their school desk, so their two-factor is managed there.");

        // Resetting comes first and the required flag is then cleared, so the member can sign in
        // without a code and enrol again.
        await twoFactor.ResetAsync("renvovex.assess", accountId, cancellationToken);
        // The required flag is cleared too, otherwise the next sign-in still demands a code.
        await twoFactor.SetRequiredAsync("renvovex.assess", accountId, false, cancellationToken);
        return Result.Success();
    }

    public async Task<Result> RemoveAsync(
        Guid organizationId,
        Guid actingUserId,
        Guid memberId,
        CancellationToken cancellationToken = default)
    {
        var (_, error) = await LoadManageableAsync(organizationId, cancellationToken);
        if (error is not null)
            return Result.Failure(error);

        var member = await FindAsync(organizationId, memberId, cancellationToken);
        if (member is null)
            return Result.Failure("Person not found.");

        if (memberId == actingUserId)
            return Result.Failure("You cannot remove your own account.");

        if (member.Role == AssessOrgRole.Owner
            && await ActorRoleAsync(organizationId, actingUserId, cancellationToken) != AssessOrgRole.Owner)
            return Result.Failure("Only the owner can remove the owner.");

        // Removing an inactive admin is allowed without this check, since they do not count toward
        // the admins who remain.
        if (member.IsActive && member.Role.IsAdminLevel() && !await AnotherActiveAdminExistsAsync(organizationId, memberId, cancellationToken))
            return Result.Failure("At least one active admin must remain.");

        // Sessions are staged for deletion before the membership, and both are persisted by the
        // one save that follows.
        await EndSessionsAsync(member.Id, cancellationToken);
        db.AssessOrgUsers.Remove(member);
        await db.SaveChangesAsync(cancellationToken);

        // Orphaned accounts are cleaned up only after the save, once this membership is gone.
        if (member.AccountId is { } accountId)
            await AssessAccounts.RemoveOrphansAsync(db, [accountId], cancellationToken);

        // The account is kept after removal only if it still has another membership, as decided by
        // RemoveOrphansAsync after the save.
        return Result.Success();
    }

    /// <summary>
    /// The organisation filter means an id from another organisation's team is reported as not
    /// found. Account is included for the returned DTO.
    /// </summary>
    private Task<AssessOrgUser?> FindAsync(Guid organizationId, Guid memberId, CancellationToken cancellationToken) =>
        db.AssessOrgUsers.Include(u => u.Account).FirstOrDefaultAsync(u => u.Id == memberId && u.OrganizationId == organizationId, cancellationToken);

    /// <summary>Whether any active admin-level member other than the given one exists in the organisation.</summary>
    private Task<bool> AnotherActiveAdminExistsAsync(Guid organizationId, Guid exceptUserId, CancellationToken cancellationToken) =>
        db.AssessOrgUsers.AnyAsync(
            u => u.OrganizationId == organizationId && u.Id != exceptUserId
                 && u.IsActive && (u.Role == AssessOrgRole.Admin || u.Role == AssessOrgRole.Owner),
            cancellationToken);

    /// <summary>Ends every cookie session the member has.</summary>
    private async Task EndSessionsAsync(Guid userId, CancellationToken cancellationToken)
    {
        // Only sessions under this scheme string are matched, keyed by the membership id rather
        // than the account id.
        var sessions = await db.AuthSessions
            .Where(s => s.Scheme == "renvovex.assess" && s.UserId == userId)
            .ToListAsync(cancellationToken);

        // RemoveRange only stages the deletions, so callers must call SaveChangesAsync afterwards;
        // each caller here does.
        db.AuthSessions.RemoveRange(sessions);
    }

    private async Task SendCredentialsAsync(
        string organisationName,
        AssessOrgUser user,
        string? password,
        bool invited,
        CancellationToken cancellationToken)
    {
        var signInUrl = (config["App:AssessAppBaseUrl"] ?? "https://assess.example").TrimEnd('/') + "/auth/sign-in";

        // The invited flag chooses between invitation and reset wording for the subject, the email
        // body and the SMS.
        var subject = invited
            ? $"You were added to {organisationName} on Renvovex Assess"
            : "Your Renvovex Assess password was reset";

        // An existing user is only added, so they sign in with their existing password. A new account gets a temporary one to set.
        var html = invited
            ? (password is null
                ? AssessEmails.StaffAddedToOrganisationHtml(organisationName, user.Name, user.Email, signInUrl)
                : AssessEmails.StaffInvitationHtml(organisationName, user.Name, user.Email, password, signInUrl))
            : AssessEmails.StaffPasswordResetHtml(organisationName, user.Name, user.Email, password!, signInUrl);

        // Email is sent before SMS, and the SMS only points back to it.
        await email.SendAsync(user.Email, user.Name, subject, html, cancellationToken);

        // SMS is attempted only when CanSms accepts the stored phone. The text never contains the
        // password.
        if (AssessPhone.CanSms(user.Phone))
        {
            var message = invited
                ? $"You were added to {organisationName} on Renvovex Assess. We emailed the details to {user.Email}."
                : $"Your Renvovex Assess password was reset. We emailed your new sign-in details to {user.Email}.";

            // The message goes to a single recipient, with null as the first argument.
            await sms.SendAsync(null, [user.Phone!], message, "Assess Staff Credentials", cancellationToken);
        }
    }
}
