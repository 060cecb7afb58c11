/*
 * Manages school-user accounts: lookup by email, password checks and login gates, the signed-in
 * user's profile, password change and reset, email change confirmed by an emailed code, sign-in
 * alerts, session listing and revocation, and onboarding tour flags. Operations that start from a
 * ClaimsPrincipal read the user id from the NameIdentifier claim, load the SchoolUser and check
 * that it belongs to the given school before acting. The reset and email-change flows store only a
 * hash of a one-time secret in a pending-request table and send the raw value by email. Confirming
 * hashes the submitted value and looks for a matching row. Session revocation deletes AuthSession
 * rows for the school scheme and then calls the epoch service for the user or session. Changes are
 * saved before alert emails are sent, so a failed send does not undo them.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Constants;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using RalleTo.Application.Identity;
using RalleTo.Application.TwoFactor;
using EvvoRix.Email;
using EvvoRix.Sms;

namespace RalleTo.Application.Accounts;

public class AccountService : IAccountService
{
    private readonly IApplicationDbContext _db;
    private readonly IPasswordHasher<SchoolUser> _passwordHasher;
    private readonly IEmailSender _email;
    private readonly ISmsService _sms;
    /// <summary>
    /// Read for the desk base URL and passed to TestAccountRedirect when choosing the address an
    /// email goes to.
    /// </summary>
    private readonly Microsoft.Extensions.Configuration.IConfiguration _config;
    private readonly IAppInformationService _appInfo;
    /// <summary>
    /// Called after session rows are deleted: per user in RevokeAllSessionsAsync and per session in
    /// RevokeSessionAsync.
    /// </summary>
    private readonly IAuthEpochService _epochs;
    private readonly ITwoFactorService _twoFactor;

    // Sessions for these schemes belong to school users (renvovex.desk for schools).
    private const string SchoolScheme = "renvovex.desk";
    /// <summary>
    /// ResetPasswordAsync rejects only when ExpiresAt is before now, so a link is still accepted at
    /// exactly its expiry instant. For example, a reset requested at 10:00 works until 10:15.
    /// </summary>
    private static readonly TimeSpan ResetTokenLifetime = TimeSpan.FromMinutes(15);
    /// <summary>
    /// ConfirmEmailChangeAsync requires ExpiresAt to be strictly after now, so a code fails at
    /// exactly its expiry instant.
    /// </summary>
    private static readonly TimeSpan EmailChangeCodeLifetime = TimeSpan.FromMinutes(15);

    public AccountService(
        IApplicationDbContext db,
        IPasswordHasher<SchoolUser> passwordHasher,
        IEmailSender email,
        ISmsService sms,
        Microsoft.Extensions.Configuration.IConfiguration config,
        IAppInformationService appInfo,
        IAuthEpochService epochs,
        ITwoFactorService twoFactor)
    {
        _db = db;
        _passwordHasher = passwordHasher;
        _email = email;
        _sms = sms;
        _config = config;
        _appInfo = appInfo;
        _epochs = epochs;
        _twoFactor = twoFactor;
    }

    /// <summary>
    /// Find every SchoolUser that can sign in with this email, across all schools.
    /// </summary>
    public async Task<List<SchoolUser>> FindSchoolUsersByEmailAsync(
        string email,
        CancellationToken cancellationToken = default)
    {
        // Only surrounding whitespace is removed. An empty list means no school has a user with
        // this stored Email.
        var normalizedEmail = email.Trim();
        return await _db.SchoolUsers
            .Where(u => u.Email == normalizedEmail)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Find the SchoolUser at a specific school for this email. Scoped per school
    /// after the subdomain has been resolved.
    /// </summary>
    public async Task<SchoolUser?> FindSchoolUserAsync(Guid schoolId, string email, CancellationToken cancellationToken = default)
    {
        // Returns null when this school has no user with the trimmed email.
        var normalizedEmail = email.Trim();
        return await _db.SchoolUsers
            .FirstOrDefaultAsync(
                u => u.SchoolId == schoolId && u.Email == normalizedEmail,
                cancellationToken);
    }

    public bool VerifyPassword(SchoolUser user, string password)
    {
        // SuccessRehashNeeded still counts as a match. The hash is not upgraded here, so callers
        // see only true or false.
        var result = _passwordHasher.VerifyHashedPassword(user, user.PasswordHash, password);
        return result is PasswordVerificationResult.Success
            or PasswordVerificationResult.SuccessRehashNeeded;
    }

    /// <summary>
    /// Post-credential checks for school staff. School users have no email
    /// verification gate; they gate on staff activation and the school being
    /// switched on.
    /// </summary>
    public async Task<LoginOutcome> GetLoginGateAsync(SchoolUser user, CancellationToken cancellationToken = default)
    {
        // Checked in order, so an inactive staff account reports PendingApproval even if its
        // school is also switched off.
        if (!user.IsActive) return LoginOutcome.PendingApproval;
        var schoolActive = await _db.Schools
            .AnyAsync(s => s.Id == user.SchoolId && s.IsActive, cancellationToken);
        // A missing school row also gives SchoolInactive, because AnyAsync finds nothing.
        if (!schoolActive) return LoginOutcome.SchoolInactive;
        return LoginOutcome.Success;
    }

    public async Task<MeDto?> GetMeAsync(ClaimsPrincipal principal)
    {
        // A missing or non-GUID NameIdentifier claim gives null rather than an error, as does a
        // user or school that no longer exists.
        var idStr = principal.FindFirstValue(ClaimTypes.NameIdentifier);
        if (idStr is null || !Guid.TryParse(idStr, out var userId)) return null;

        // These are read-only queries, so nothing loaded here is tracked for a later SaveChanges.
        var user = await _db.SchoolUsers
            .AsNoTracking()
            .FirstOrDefaultAsync(u => u.Id == userId);
        if (user is null) return null;

        // PlanRef is loaded along with the school row. BuildMeAsync then takes Limits from
        // school.GetEffectiveLimits().
        var school = await _db.Schools
            .AsNoTracking()
            .Include(s => s.PlanRef)
            .FirstOrDefaultAsync(s => s.Id == user.SchoolId);
        if (school is null) return null;

        // BuildMeAsync does not set IsImpersonated, so the flag is only turned on by the
        // with-expression below.
        var dto = await BuildMeAsync(user, school);

        // A principal carrying the "impersonator" claim was minted by a
        // platform admin; surface the flag so the client can render the banner.
        return principal.HasClaim(c => c.Type == "impersonator")
            ? dto with { IsImpersonated = true }
            : dto;
    }

    /// <summary>
    /// Can be called directly with a user and school that are already loaded. Its only extra lookup
    /// is the two-factor status for the school scheme, and it never marks the result as
    /// impersonated.
    /// </summary>
    public async Task<MeDto> BuildMeAsync(SchoolUser user, School school)
    {
        var twoFactor = await _twoFactor.GetStatusAsync(SchoolScheme, user.Id);

        return new MeDto
        {
            Id = user.Id,
            SchoolId = user.SchoolId,
            SchoolName = school.Name,
            SchoolSlug = school.Slug,
            SchoolLogoUrl = school.LogoUrl,
            Email = user.Email,
            Name = user.Name,
            PhoneNumber = user.PhoneNumber,
            Role = user.Role.ToString(),
            Permissions = user.Permissions,
            PasswordChangeRequired = user.PasswordChangeRequired,
            StaffId = user.StaffId,
            OnboardingToursSeen = user.OnboardingToursSeen,
            TwoFactorEnabled = twoFactor.Enabled,
            TwoFactorRequired = twoFactor.Required,
            Limits = school.GetEffectiveLimits()
        };
    }

    public async Task<Result> ChangePasswordAsync(
        ClaimsPrincipal principal,
        Guid schoolId,
        ChangePasswordRequest request,
        string? ipAddress = null,
        CancellationToken cancellationToken = default)
    {
        var idStr = principal.FindFirstValue(ClaimTypes.NameIdentifier);
        if (idStr is null || !Guid.TryParse(idStr, out var userId))
            return Result.Failure("User not found.");

        var user = await _db.SchoolUsers.FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        // The schoolId check stops a principal from one school acting on a user of another. Both
        // this case and a missing user return the same "User not found." message.
        if (user is null || user.SchoolId != schoolId) return Result.Failure("User not found.");
        if (!VerifyPassword(user, request.CurrentPassword))
            return Result.Failure("Current password is incorrect.");

        // Setting a new password also clears the forced-change flag, which accepts an invitation.
        // Sessions are not revoked here, unlike the reset flow.
        user.PasswordHash = _passwordHasher.HashPassword(user, request.NewPassword);
        user.PasswordChangeRequired = false;
        user.InvitationStatus = InvitationStatus.Accepted;
        // Saved before the alert, so the new password stands even if the school lookup or the
        // email send fails afterwards.
        await _db.SaveChangesAsync(cancellationToken);

        // Security alert — goes to the user's own address.
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        // No alert is sent when the school row is missing, but the change has already been saved.
        if (school is not null)
        {
            // Because the links go through BuildDeskLink, a school with a custom Domain gets links
            // on that domain.
            var resetUrl = BuildDeskLink(school, "/auth/forgot-password");
            var accountUrl = BuildDeskLink(school, "/app/account-settings");
            var alertHtml = SchoolEmails.PasswordChangedAlertHtml(
                user.Name, school.Name, ipAddress ?? "Unknown", DateTimeOffset.UtcNow, resetUrl, accountUrl);
            await _email.SendAsync(user.Email, user.Name, "Your Renvovex password was changed", alertHtml, cancellationToken);
        }

        return Result.Success();
    }

    public async Task<Result> RequestEmailChangeAsync(ClaimsPrincipal principal, Guid schoolId, RequestEmailChangeRequest request, CancellationToken cancellationToken = default)
    {
        var idStr = principal.FindFirstValue(ClaimTypes.NameIdentifier);
        if (idStr is null || !Guid.TryParse(idStr, out var userId))
            return Result.Failure("User not found.");

        var user = await _db.SchoolUsers.FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        if (user is null || user.SchoolId != schoolId) return Result.Failure("User not found.");
        if (!VerifyPassword(user, request.CurrentPassword))
            return Result.Failure("Current password is incorrect.");

        // The comparison ignores case, so a request that changes only the letter case of the
        // current address is refused.
        var newEmail = request.NewEmail.Trim();
        if (string.Equals(newEmail, user.Email, StringComparison.OrdinalIgnoreCase))
            return Result.Failure("That's already your current email.");

        // Uniqueness is checked only within the same school. The same address may belong to users
        // at other schools, which is why a password reset can match several users.
        if (await _db.SchoolUsers.AnyAsync(u => u.SchoolId == schoolId && u.Email == newEmail && u.Id != userId, cancellationToken))
            return Result.Failure("This email is already in use at this school.");

        // Any earlier pending change for this user is deleted directly in the database first, so
        // an older emailed code stops working once a new one is issued.
        await _db.PendingSchoolUserEmailChanges.Where(r => r.SchoolUserId == userId).ExecuteDeleteAsync(cancellationToken);

        // Only the hash of the six-digit code is stored. The plain code is used only to build the
        // email body.
        var code = SecureCodeGenerator.GenerateNumericCode(6);
        _db.PendingSchoolUserEmailChanges.Add(new PendingSchoolUserEmailChange
        {
            SchoolUserId = userId,
            NewEmail = newEmail,
            CodeHash = SecureCodeGenerator.Hash(code),
            ExpiresAt = DateTimeOffset.UtcNow.Add(EmailChangeCodeLifetime),
        });
        await _db.SaveChangesAsync(cancellationToken);

        var html = SchoolEmails.EmailChangeCodeHtml(user.Name, newEmail, code);
        // The code goes to the new address, resolved through TestAccountRedirect from
        // configuration, the school id and that address.
        var to = TestAccountRedirect.ResolveEmail(_config, schoolId, newEmail);
        await _email.SendAsync(to, user.Name, "Confirm your new Renvovex email", html, cancellationToken);

        return Result.Success();
    }

    public async Task<Result> ConfirmEmailChangeAsync(ClaimsPrincipal principal, Guid schoolId, ConfirmEmailChangeRequest request, string? ipAddress = null, CancellationToken cancellationToken = default)
    {
        var idStr = principal.FindFirstValue(ClaimTypes.NameIdentifier);
        if (idStr is null || !Guid.TryParse(idStr, out var userId))
            return Result.Failure("User not found.");

        var user = await _db.SchoolUsers.FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        if (user is null || user.SchoolId != schoolId) return Result.Failure("User not found.");

        // The submitted code is trimmed before hashing, so a code pasted with stray spaces still
        // matches.
        var codeHash = SecureCodeGenerator.Hash(request.Code.Trim());
        // Only unexpired rows for this same user can match. Ordering by CreatedAt picks the newest
        // row if several share the hash.
        var pending = await _db.PendingSchoolUserEmailChanges
            .Where(r => r.SchoolUserId == userId && r.CodeHash == codeHash && r.ExpiresAt > DateTimeOffset.UtcNow)
            .OrderByDescending(r => r.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);
        // Wrong and expired codes give the same message. A failed attempt leaves the pending row
        // in place.
        if (pending is null) return Result.Failure("Invalid or expired code.");

        // Checked again because another user at this school may have taken the address since the
        // code was sent.
        if (await _db.SchoolUsers.AnyAsync(u => u.SchoolId == schoolId && u.Email == pending.NewEmail && u.Id != userId, cancellationToken))
            return Result.Failure("This email is already in use at this school.");

        var oldEmail = user.Email;
        user.Email = pending.NewEmail;
        // The pending row is removed in the same save as the email update, which makes the code
        // single-use.
        _db.PendingSchoolUserEmailChanges.Remove(pending);
        await _db.SaveChangesAsync(cancellationToken);

        // Security alert — to the OLD address, so the real account owner can
        // spot an unauthorized change.
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is not null)
        {
            var html = SchoolEmails.EmailChangedAlertHtml(
                user.Name, school.Name, oldEmail, user.Email, ipAddress ?? "Unknown", DateTimeOffset.UtcNow);
            // oldEmail was captured before the update, because user.Email already holds the new
            // address here.
            var to = TestAccountRedirect.ResolveEmail(_config, schoolId, oldEmail);
            await _email.SendAsync(to, user.Name, "Your Renvovex email was changed", html, cancellationToken);
        }

        return Result.Success();
    }

    /// <summary>
    /// Describes the device from the session's client, device name and user agent. A missing IP
    /// shows as "Unknown", and the alert goes to the stored user.Email.
    /// </summary>
    public async Task SendLoginNotificationAsync(SchoolUser user, School school, AuthSession session, CancellationToken cancellationToken = default)
    {
        var device = DeviceDescription.Describe(session.Client, session.DeviceName, session.UserAgent);
        var resetUrl = BuildDeskLink(school, "/auth/forgot-password");
        var accountUrl = BuildDeskLink(school, "/app/account-settings");
        var html = SchoolEmails.LoginNotificationHtml(
            user.Name, school.Name, session.IpAddress ?? "Unknown",
            DateTimeOffset.UtcNow, device, session.Location, resetUrl, accountUrl);

        await _email.SendAsync(user.Email, user.Name, "New sign-in to your Renvovex account", html, cancellationToken);
    }

    /// <summary>
    /// Always returns success so we don't leak whether an email is registered.
    /// </summary>
    public async Task RequestPasswordResetAsync(ForgotPasswordRequest request, CancellationToken cancellationToken = default)
    {
        // 1 email could match multiple SchoolUsers across schools.
        // Issue a reset link for every match.
        var users = await FindSchoolUsersByEmailAsync(request.Email, cancellationToken);
        // When nothing matches, the method ends quietly with no email and no error.
        if (users.Count == 0) return;

        foreach (var user in users)
        {
            // Each user's older reset requests are deleted first, so only the newest link for that
            // user can work.
            await _db.PasswordResetRequests
                .Where(r => r.SchoolUserId == user.Id)
                .ExecuteDeleteAsync(cancellationToken);

            // 32 random bytes become a 64-character hex token. Only its hash is stored; the raw
            // token appears only in the emailed link.
            var rawToken = Convert.ToHexString(
                System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));

            _db.PasswordResetRequests.Add(new PasswordResetRequest
            {
                SchoolUserId = user.Id,
                CodeHash = SecureCodeGenerator.Hash(rawToken),
                ExpiresAt = DateTimeOffset.UtcNow.Add(ResetTokenLifetime),
            });
            // Saved once per user inside the loop, so a failure on a later user leaves earlier
            // users' tokens stored and their emails sent.
            await _db.SaveChangesAsync(cancellationToken);

            // Show the school's name in the email so the user knows which
            // institution they're resetting on (in case they have multiple).
            var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == user.SchoolId, cancellationToken);

            // If the school is missing, BuildDeskLink falls back to the configured base URL, the
            // email says "your school", and it goes to the stored address.
            var link = BuildResetLink(school, rawToken);
            var html = SchoolEmails.PasswordResetLinkHtml(
                user.Name, school?.Name ?? "your school", link);

            var to = school is null
                ? user.Email
                : TestAccountRedirect.ResolveEmail(_config, school.Id, user.Email);

            await _email.SendAsync(to, user.Name, "Reset your Renvovex password", html, cancellationToken);
        }
    }

    public async Task<Result> ResetPasswordAsync(ResetPasswordRequest request, string? ipAddress = null, CancellationToken cancellationToken = default)
    {
        // The token is hashed the same way as at creation and looked up by hash alone. The request
        // carries no user id or email.
        var tokenHash = SecureCodeGenerator.Hash(request.Token);
        var reset = await _db.PasswordResetRequests
            .FirstOrDefaultAsync(r => r.CodeHash == tokenHash, cancellationToken);

        // Expired rows are rejected here but not deleted.
        if (reset is null || reset.ExpiresAt < DateTimeOffset.UtcNow)
            return Result.Failure("Invalid or expired reset link.");

        var user = await _db.SchoolUsers.FirstOrDefaultAsync(u => u.Id == reset.SchoolUserId, cancellationToken);
        if (user is null) return Result.Failure("Account not found.");

        user.PasswordHash = _passwordHasher.HashPassword(user, request.NewPassword);
        user.PasswordChangeRequired = false;
        user.InvitationStatus = InvitationStatus.Accepted;
        // The request row is removed in the same save as the new hash, which makes the link
        // single-use.
        _db.PasswordResetRequests.Remove(reset);
        await _db.SaveChangesAsync(cancellationToken);

        // Force re-login everywhere: a reset secures a possibly-compromised account.
        await RevokeAllSessionsAsync(user.Id, cancellationToken);

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == user.SchoolId, cancellationToken);
        if (school is not null)
        {
            var resetUrl = BuildDeskLink(school, "/auth/forgot-password");
            var accountUrl = BuildDeskLink(school, "/app/account-settings");
            var alertHtml = SchoolEmails.PasswordChangedAlertHtml(
                user.Name, school.Name, ipAddress ?? "Unknown", DateTimeOffset.UtcNow, resetUrl, accountUrl);
            var to = TestAccountRedirect.ResolveEmail(_config, school.Id, user.Email);
            await _email.SendAsync(to, user.Name, "Your Renvovex password was changed", alertHtml, cancellationToken);
        }

        return Result.Success();
    }

    /// <summary>
    /// Public school desk URL — no tenant required. Prefers the school's
    /// claimed domain, falls back to the platform school-app origin. Used for
    /// outbound password-reset / security alert emails.
    /// </summary>
    private string BuildDeskLink(School? school, string path)
    {
        // school may be null. The null-conditional sends a missing school, or one with a blank
        // Domain, to the configured base URL.
        if (!string.IsNullOrWhiteSpace(school?.Domain))
            return $"https://{school.Domain}{path}";

        // A trailing slash is trimmed from the base. For example, a base ending in "/" joined with
        // "/auth/forgot-password" gets exactly one slash between them.
        var baseUrl = _config["App:SchoolAppBaseUrl"] ?? "https://desk.renvovex.example";
        return $"{baseUrl.TrimEnd('/')}{path}";
    }

    /// <summary>
    /// The token comes from Convert.ToHexString, so it holds only 0-9 and A-F and needs no URL
    /// escaping.
    /// </summary>
    private string BuildResetLink(School? school, string rawToken)
        => BuildDeskLink(school, $"/auth/reset-password?token={rawToken}");

    /// <summary>
    /// Returns the number of session rows deleted. The epoch bump runs even when that count is
    /// zero.
    /// </summary>
    public async Task<int> RevokeAllSessionsAsync(Guid userId, CancellationToken cancellationToken = default)
    {
        // School-user scheme only.
        var deleted = await _db.AuthSessions
            .Where(s => s.UserId == userId && s.Scheme == SchoolScheme)
            .ExecuteDeleteAsync(cancellationToken);
        await _epochs.BumpUserAsync(SchoolScheme, userId);
        return deleted;
    }

    public async Task<IReadOnlyList<SessionDto>> GetSessionsAsync(Guid userId, Guid? currentSessionId, CancellationToken cancellationToken = default)
    {
        var now = DateTimeOffset.UtcNow;
        // Expired sessions are filtered out in the query. Rows are projected into an anonymous
        // type, and DeviceDescription runs in memory after ToListAsync.
        var sessions = await _db.AuthSessions
            .Where(s => s.UserId == userId && s.Scheme == SchoolScheme && s.ExpiresAt > now)
            .OrderByDescending(s => s.CreatedAt)
            .Select(s => new { s.Id, s.IpAddress, s.CreatedAt, s.ExpiresAt, s.ImpersonatedByPlatformAdminId, s.Client, s.DeviceName, s.UserAgent, s.Location })
            .ToListAsync(cancellationToken);

        // IsCurrent is true only for the id passed as currentSessionId, and a null id marks none.
        // A session counts as impersonated when it records a platform admin id.
        return sessions.Select(s => new SessionDto(s.Id, s.IpAddress, s.CreatedAt, s.ExpiresAt, s.Id == currentSessionId, s.ImpersonatedByPlatformAdminId is not null, DeviceDescription.Describe(s.Client, s.DeviceName, s.UserAgent))).ToList();
    }

    public async Task<Result> RevokeSessionAsync(Guid userId, Guid sessionId, CancellationToken cancellationToken = default)
    {
        // Filtering on userId and scheme means a session id belonging to another user deletes
        // nothing and returns "Session not found."
        var deleted = await _db.AuthSessions
            .Where(s => s.Id == sessionId && s.UserId == userId && s.Scheme == SchoolScheme)
            .ExecuteDeleteAsync(cancellationToken);
        if (deleted == 0) return Result.Failure("Session not found.");
        // The epoch service is called only after a row was actually deleted.
        await _epochs.RevokeSessionAsync(sessionId);
        return Result.Success();
    }

    public async Task MarkOnboardingTourSeenAsync(Guid userId, string tourId, CancellationToken cancellationToken = default)
    {
        var user = await _db.SchoolUsers.FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        // Unknown users and tour ids already recorded are ignored, so repeated calls add no
        // duplicates.
        if (user is null || user.OnboardingToursSeen.Contains(tourId)) return;
        // Builds a new collection from the old entries plus tourId and assigns it to the property,
        // rather than adding to the existing one.
        user.OnboardingToursSeen = [.. user.OnboardingToursSeen, tourId];
        await _db.SaveChangesAsync(cancellationToken);
    }
}
