using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Constants;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// <summary>
/// Sign-in for Renvovex Assess. The credential lives on the shared account. Email and password check out, then
/// there is a pick: a single organisation signs you in directly, two or more hands back the list to choose
/// from.
/// </summary>
public class AssessAuthService : IAssessAuthService
{
    private static readonly TimeSpan SelectionLifetime = TimeSpan.FromMinutes(5);
    private readonly IApplicationDbContext _db;
    private readonly IPasswordHasher<AssessOrgUser> _hasher;

    public AssessAuthService(IApplicationDbContext db, IPasswordHasher<AssessOrgUser> hasher)
    {
        _db = db;
        _hasher = hasher;
    }

    public Task<AssessAccount?> FindAccountAsync(string email, CancellationToken cancellationToken = default)
    {
        // The address is trimmed and lower-cased before the lookup, because the query compares it
        // exactly.
        var normalized = email.Trim().ToLowerInvariant(); // accounts are stored lower-cased
        return _db.AssessAccounts.FirstOrDefaultAsync(a => a.Email == normalized, cancellationToken);
    }

    /// <summary>
    /// Checks a password against the account's hash. The hasher is handed no user, only the account's hash.
    /// </summary>
    public bool VerifyPassword(AssessAccount account, string password)
    {
        // An account with no hash on file can never sign in by password.
        if (string.IsNullOrEmpty(account.PasswordHash)) return false;
        // The hasher gets null in place of a user because the hash lives on the account, not on
        // any one organisation row. This only works while the hasher ignores its user argument.
        var result = _hasher.VerifyHashedPassword(null!, account.PasswordHash, password);
        // SuccessRehashNeeded is accepted as a match. The stored hash is not upgraded here.
        return result is PasswordVerificationResult.Success or PasswordVerificationResult.SuccessRehashNeeded;
    }

    // ------------------------------------------------------------------ sign-in selection

    /// <summary>
    /// Every organisation row the account signs in through, with its organisation, ordered by organisation name.
    /// </summary>
    public async Task<IReadOnlyList<AssessOrgUser>> ListSignInMembershipsAsync(
        Guid accountId,
        CancellationToken cancellationToken = default)
    {
        // The list is ordered by organisation name so the picker shows a stable order.
        return await AssessAccounts.SignInMemberships(_db, accountId)
            .Include(u => u.Organization)
            .OrderBy(u => u.Organization.Name)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Records a pending organisation choice for the account and returns the one-time token for it. Only the
    /// token's hash is stored, and it expires after a few minutes.
    /// </summary>
    public async Task<string> CreateSelectionAsync(
        Guid accountId,
        bool rememberMe,
        CancellationToken cancellationToken = default)
    {
        // The 32 random bytes become a 64-character hex token. Only its hash is saved, so the
        // plain token exists only in the return value.
        var token = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));

        _db.AssessOrgSelections.Add(new AssessOrgSelection
        {
            CodeHash = SecureCodeGenerator.Hash(token),
            AccountId = accountId,
            RememberMe = rememberMe,
            ExpiresAt = DateTimeOffset.UtcNow.Add(SelectionLifetime)
        });

        // Old picks would pile up otherwise.
        var cutoff = DateTimeOffset.UtcNow.AddDays(-1);
        var stale = await _db.AssessOrgSelections.Where(s => s.ExpiresAt < cutoff).ToListAsync(cancellationToken);
        _db.AssessOrgSelections.RemoveRange(stale);

        // The new selection and the cleanup are saved together in one call.
        await _db.SaveChangesAsync(cancellationToken);
        return token;
    }

    /// <summary>
    /// Turns a pick into the membership behind it, if there still is one, and the account's choice about
    /// staying signed in. The membership is looked up among the account's own sign-in rows, so a token cannot
    /// name a different account's organisation. The token is spent only once a membership is found.
    /// </summary>
    public async Task<(AssessOrgUser? Membership, bool RememberMe)> ExchangeSelectionAsync(
        string token,
        Guid organisationId,
        CancellationToken cancellationToken = default)
    {
        var hash = SecureCodeGenerator.Hash(token.Trim());
        var now = DateTimeOffset.UtcNow;

        // All three conditions must hold together. The token must be known by its hash, unused and
        // unexpired, and a miss on any of them returns the same empty answer.
        var selection = await _db.AssessOrgSelections.FirstOrDefaultAsync(
            s => s.CodeHash == hash && s.UsedAt == null && s.ExpiresAt > now,
            cancellationToken);
        if (selection == null) return (null, false);

        // Searching only among the selection's own account rows is what stops a token from
        // reaching another account's organisation.
        var user = await AssessAccounts.SignInMemberships(_db, selection.AccountId)
            .FirstOrDefaultAsync(u => u.OrganizationId == organisationId, cancellationToken);
        if (user == null) return (null, false);

        // UsedAt is set only after a membership is found. A mistaken organisation id therefore
        // leaves the token open for another try until it expires.
        selection.UsedAt = now;
        await _db.SaveChangesAsync(cancellationToken);
        return (user, selection.RememberMe);
    }

    // ------------------------------------------------------------------ sign-in

    /// <summary>
    /// Every organisation the signed-in account may switch between, with the current one marked. A
    /// school-linked row has none to offer.
    /// </summary>
    public async Task<IReadOnlyList<AssessOrganisationChoiceDto>> ListOrganisationsAsync(
        Guid userId,
        CancellationToken cancellationToken = default)
    {
        // The account behind the signed-in row is what the organisations are listed for.
        var current = await _db.AssessOrgUsers.AsNoTracking()
            .Where(u => u.Id == userId)
            .Select(u => new { u.AccountId, u.OrganizationId, u.SchoolUserId })
            .FirstOrDefaultAsync(cancellationToken);
        // Rows with no account have nothing to switch between, and neither do school-linked rows,
        // so both get an empty list.
        if (current?.AccountId == null || current.SchoolUserId != null) return Array.Empty<AssessOrganisationChoiceDto>();

        return await AssessAccounts.SignInMemberships(_db, current.AccountId.Value)
            .AsNoTracking()
            .OrderBy(u => u.Organization.Name)
            .Select(u => new AssessOrganisationChoiceDto
            {
                OrganisationId = u.OrganizationId,
                Name = u.Organization.Name,
                Slug = u.Organization.Slug,
                Role = u.Role.ToString(),
                Current = u.OrganizationId == current.OrganizationId
            })
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// This returns the account's sign-in row in the target organisation, or null when there is
    /// nothing to switch to.
    /// </summary>
    public async Task<AssessOrgUser?> FindSwitchTargetAsync(
        Guid userId,
        Guid organisationId,
        CancellationToken cancellationToken = default)
    {
        // Only a row of the account's own may switch, and only to another organisation.
        var current = await _db.AssessOrgUsers.AsNoTracking()
            .Where(u => u.Id == userId)
            .Select(u => new { u.AccountId, u.OrganizationId, u.SchoolUserId })
            .FirstOrDefaultAsync(cancellationToken);
        // A missing row, a school-linked row and a switch to the organisation already in use all
        // return null.
        if (current?.AccountId == null || current.SchoolUserId != null || current.OrganizationId == organisationId)
            return null;

        return await AssessAccounts.SignInMemberships(_db, current.AccountId.Value)
            .FirstOrDefaultAsync(u => u.OrganizationId == organisationId, cancellationToken);
    }

    public async Task MarkSignedInAsync(Guid userId, CancellationToken cancellationToken = default)
    {
        // An unknown id is ignored without error.
        var user = await _db.AssessOrgUsers.FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        if (user != null)
        {
            user.LastLoginAt = DateTimeOffset.UtcNow;
            await _db.SaveChangesAsync(cancellationToken);
        }
    }

    public async Task<AssessSessionDto?> GetSessionAsync(Guid userId, CancellationToken cancellationToken = default)
    {
        // The school user's active flag, role and permissions come from three subqueries on the
        // same id. They are null when the row has no school link.
        var row = await _db.AssessOrgUsers.AsNoTracking()
            .Where(u => u.Id == userId)
            .Select(u => new
            {
                u.Id,
                u.Name,
                u.Email,
                u.Role,
                u.IsActive,
                u.SchoolUserId,
                u.AccountId,
                u.OrganizationId,
                OrganisationName = u.Organization.Name,
                OrganisationSlug = u.Organization.Slug,
                u.Organization.BillingSource,
                u.Organization.SubscriptionStatus,
                u.Organization.TrialEndsAt,
                u.Organization.PeriodEndsAt,
                PlanName = u.Organization.AssessPlan != null ? u.Organization.AssessPlan.Name : null,
                SchoolLinked = u.Organization.SchoolId != null,
                PasswordChangeRequired = u.Account != null && u.Account.PasswordChangeRequired,
                // A row with no account, or a school-linked row, counts as one organisation. Otherwise the
                // account's own active rows in approved organisations are counted.
                OrganisationCount = u.AccountId == null || u.SchoolUserId != null
                    ? 1
                    : _db.AssessOrgUsers.Count(m => m.AccountId == u.AccountId && m.SchoolUserId == null && m.IsActive
                        && m.Organization.Status == AssessOrganizationStatus.Approved),
                u.Phone,
                ContactPhone = u.Organization.ContactPhone,
                u.Organization.Country,
                SchoolUserActive = _db.SchoolUsers.Where(s => s.Id == u.SchoolUserId).Select(s => (bool?)s.IsActive).FirstOrDefault(),
                SchoolRole = _db.SchoolUsers.Where(s => s.Id == u.SchoolUserId).Select(s => (SchoolUserRole?)s.Role).FirstOrDefault(),
                SchoolPermissions = _db.SchoolUsers.Where(s => s.Id == u.SchoolUserId).Select(s => s.Permissions).FirstOrDefault()
            })
            .FirstOrDefaultAsync(cancellationToken);
        // An unknown user row gives no session.
        if (row == null) return null;

        // A school-linked row answers to its school user's access, an organisation's own row to its own.
        var access = AssessPermissions.Resolve(row.IsActive, row.Role, row.SchoolUserId,
            row.SchoolUserActive, row.SchoolRole, row.SchoolPermissions);
        // Access is settled before billing state is worked out, so an inactive user gets no
        // session whatever the organisation's plan.
        if (!access.Active) return null;
        var state = await AssessAccessState.EvaluateAsync(
            _db, row.OrganizationId, row.BillingSource, row.SubscriptionStatus,
            row.TrialEndsAt, row.PeriodEndsAt, DateTimeOffset.UtcNow, cancellationToken);

        // Two-step login is read off the account rather than off whichever membership the sign-in came
        // through. A row with no account has nothing to read it from.
        var twoFactor = row.AccountId == null
            ? null
            : await _db.TwoFactorCredentials.AsNoTracking()
                .Where(c => c.Scheme == "renvovex.assess" && c.OwnerId == row.AccountId.Value)
                .Select(c => new { c.Enabled, c.Required })
                .FirstOrDefaultAsync(cancellationToken);

        return new AssessSessionDto
        {
            UserId = row.Id,
            UserName = row.Name,
            Email = row.Email,
            Role = access.Role.ToString(),
            Permissions = access.Permissions,
            OrganisationId = row.OrganizationId,
            OrganisationName = row.OrganisationName,
            OrganisationSlug = row.OrganisationSlug,
            // Without a plan the organisation is on its trial. A school Assess is included in the school's plan.
            PlanName = row.BillingSource == AssessBillingSource.SchoolEnterprisePlan
                ? "Included in your school plan"
                : row.PlanName ?? "Free trial",
            BillingSource = row.BillingSource.ToString(),
            SchoolLinked = row.SchoolLinked,
            Country = AssessPhone.NormaliseCountry(row.Country),
            Currency = AssessCurrency.CodeFor(row.Country),
            CanCharge = AssessCurrency.CanCharge(row.Country),
            MinPriceMajor = AssessMoney.ToMajor(AssessCurrency.ForCountry(row.Country).MinPriceMinor),
            MaxPriceMajor = AssessMoney.ToMajor(AssessCurrency.ForCountry(row.Country).MaxPriceMinor),
            MinWithdrawalMajor = AssessMoney.ToMajor(AssessCurrency.ForCountry(row.Country).MinWithdrawalMinor),
            PasswordChangeRequired = row.PasswordChangeRequired,
            Access = state.State.ToString(),
            // Asked only of a row without a school link in Ghana when neither the user nor the organisation
            // has a phone number on file.
            NeedsPhone = row.SchoolUserId == null
                && AssessPhone.IsGhana(row.Country)
                && string.IsNullOrWhiteSpace(row.Phone)
                && string.IsNullOrWhiteSpace(row.ContactPhone),
            // How many organisations the account may work in, for the switcher.
            OrganisationCount = Math.Max(1, row.OrganisationCount),
            SubscriptionStatus = row.SubscriptionStatus.ToString(),
            TrialEndsAt = state.TrialEndsAt,
            PeriodEndsAt = state.PeriodEndsAt,
            GraceEndsAt = state.GraceEndsAt,
            TwoFactorEnabled = twoFactor?.Enabled ?? false,
            TwoFactorRequired = twoFactor?.Required ?? false
        };
    }

    public Task<AssessAccount?> FindAccountByIdAsync(Guid accountId, CancellationToken cancellationToken = default) =>
        _db.AssessAccounts.FirstOrDefaultAsync(a => a.Id == accountId, cancellationToken);

    /// <summary>
    /// The account behind an Assess user row, if it has one.
    /// </summary>
    public Task<AssessAccount?> FindAccountForUserAsync(
        Guid assessUserId,
        CancellationToken cancellationToken = default) =>
        _db.AssessOrgUsers
            .Where(u => u.Id == assessUserId && u.AccountId != null)
            .Select(u => u.Account)
            .FirstOrDefaultAsync(cancellationToken);

    public async Task<Result> ChangePasswordAsync(
        Guid userId,
        string currentPassword,
        string newPassword,
        CancellationToken cancellationToken = default)
    {
        // The password lives on the account behind the signed-in user row, so that is what is checked and
        // replaced.
        var account = await _db.AssessOrgUsers
            .Where(u => u.Id == userId && u.Account != null)
            .Select(u => u.Account)
            .FirstOrDefaultAsync(cancellationToken);

        // An unknown user, a row without an account and a wrong current password all get the same
        // message.
        if (account == null || !VerifyPassword(account, currentPassword))
            return Result.Failure("Your current password is not right.");
        // This comparison is made only after the current password has been verified.
        if (currentPassword == newPassword)
            return Result.Failure("Choose a password different from your current one.");

        // The new hash replaces the old one on the account, so every organisation row signing in
        // through it uses the new password.
        account.PasswordHash = _hasher.HashPassword(null!, newPassword);
        account.PasswordChangeRequired = false; // a chosen password settles the one they had to change
        account.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    public async Task<AssessOrgUser?> ExchangeHandoffAsync(string code, CancellationToken cancellationToken = default)
    {
        var hash = SecureCodeGenerator.Hash(code.Trim());
        var now = DateTimeOffset.UtcNow;

        // Claimed with a conditional update: two requests carrying the same code cannot both pass it.
        // Expired codes fail the guard too.
        var claimed = await _db.AssessHandoffCodes
            .Where(c => c.CodeHash == hash && c.UsedAt == null && c.ExpiresAt > now)
            .ExecuteUpdateAsync(s => s.SetProperty(c => c.UsedAt, now), cancellationToken);
        // Zero rows means the code was unknown, already spent or expired. When two requests race
        // on the same code, only the one whose update changed a row gets past this point.
        if (claimed == 0) return null;

        // The row is read again by its hash because the bulk update returns only a count. The code
        // was just claimed above, so the row is expected to exist when this query runs.
        var userId = await _db.AssessHandoffCodes.AsNoTracking()
            .Where(c => c.CodeHash == hash)
            .Select(c => c.AssessOrgUserId)
            .FirstAsync(cancellationToken);

        // A spent code can still yield nothing when the row has since been deactivated or its
        // organisation is no longer approved. The code stays used in that case.
        return await _db.AssessOrgUsers
            .FirstOrDefaultAsync(u => u.Id == userId && u.IsActive && u.Organization.Status == AssessOrganizationStatus.Approved,
                cancellationToken);
    }
}
