/*
 * Manages changes to a school's admin email and phone through a staged, code-confirmed flow, plus
 * a platform-admin override and identity check. A school admin whose school already has a contact
 * on file requests a code for that current contact, with the password re-checked. Verifying that
 * code returns a single-use token, which is then passed with the new email or phone to send a
 * six-digit code to the new contact; confirming that code writes the new values. A school with no
 * contact yet skips the first two steps, and both self-service confirmation and the forced reset
 * end by alerting the old and new contacts.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Accounts;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Application.Payroll;
using RalleTo.Application.PlatformNotifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Schools;

/// <summary>
/// The school-admin methods each begin with AuthorizeSchoolAdminAsync, while ForceSetAsync and the
/// two identity-verification methods take no ClaimsPrincipal and act on the identifiers passed in.
/// </summary>
public class SchoolAdminContactService : ISchoolAdminContactService
{
    /// <summary>
    /// Pending changes and authorization tokens are written here as hashes only; the plain code or
    /// token is never stored by this class.
    /// </summary>
    private readonly IApplicationDbContext _db;
    private readonly IAccountService _accounts;
    /// <summary>
    /// Every call in this class passes the ChangeAdminContact action with a null third argument, so
    /// the old-contact steps and the platform identity check share that action.
    /// </summary>
    private readonly IPayrollActionConfirmationService _confirmation;
    private readonly IEmailSender _email;
    private readonly IPlatformSmsService _sms;
    /// <summary>
    /// Receives audit notices for forced resets and for each identity-verification attempt.
    /// </summary>
    private readonly IPlatformNotifier _platformNotifier;

    public SchoolAdminContactService(
        IApplicationDbContext db,
        IAccountService accounts,
        IPayrollActionConfirmationService confirmation,
        IEmailSender email,
        IPlatformSmsService sms,
        IPlatformNotifier platformNotifier)
    {
        _db = db;
        _accounts = accounts;
        _confirmation = confirmation;
        _email = email;
        _sms = sms;
        _platformNotifier = platformNotifier;
    }

    /// <summary>
    /// Returns the stored admin email and phone, either of which may be null, so a caller can
    /// choose between RequestOldContactCodeAsync and going straight to RequestNewContactCodeAsync.
    /// </summary>
    public async Task<Result<SchoolAdminContactStatusDto>> GetStatusAsync(ClaimsPrincipal principal, Guid schoolId, CancellationToken cancellationToken = default)
    {
        // No password is needed just to read the status, but role and school membership are still
        // enforced.
        var (_, error) = await AuthorizeSchoolAdminAsync(principal, schoolId, cancellationToken);
        if (error != null)
            return Result<SchoolAdminContactStatusDto>.Failure(error);

        var school = await _db.Schools.AsNoTracking().FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school == null)
            return Result<SchoolAdminContactStatusDto>.Failure("School not found.");

        return Result<SchoolAdminContactStatusDto>.Success(new SchoolAdminContactStatusDto
        {
            AdminEmail = school.AdminEmail,
            AdminPhone = school.AdminPhone,
        });
    }

    /// <summary>
    /// Step 1 of a self-service change. Only reachable for a school that already HAS an admin
    /// contact on file (callers must check that first via <see cref="GetStatusAsync"/> and route
    /// to <see cref="RequestNewContactCodeAsync"/> directly otherwise). Re-confirms the caller's
    /// password, then requests a fresh confirmation code for whichever contact(s) are currently on
    /// file.
    /// </summary>
    public async Task<Result> RequestOldContactCodeAsync(ClaimsPrincipal principal, Guid schoolId, string currentPassword, CancellationToken cancellationToken = default)
    {
        // Passing currentPassword makes the helper also check the password against the account,
        // not just the role.
        var (_, error) = await AuthorizeSchoolAdminAsync(principal, schoolId, cancellationToken, currentPassword);
        if (error != null)
            return Result.Failure(error);

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school == null)
            return Result.Failure("School not found.");

        // A contact counts as on file when either the email or the phone is non-blank; this step
        // is refused only when both are blank.
        if (string.IsNullOrWhiteSpace(school.AdminEmail) && string.IsNullOrWhiteSpace(school.AdminPhone))
            return Result.Failure("This school has no admin contact on file yet - request a code for the new contact directly instead.");

        // The confirmation service's Result is returned as is, including any failure it reports.
        return await _confirmation.RequestCodeAsync(schoolId, PayrollConfirmationAction.ChangeAdminContact, null, cancellationToken);
    }

    /// <summary>
    /// Step 2. Returns a short-lived, single-use authorization token only the school's CURRENT
    /// contact could have obtained.
    /// </summary>
    public async Task<Result<AdminContactAuthorizationDto>> VerifyOldContactCodeAsync(ClaimsPrincipal principal, Guid schoolId, string code, CancellationToken cancellationToken = default)
    {
        // Unlike step 1, no password is passed, so only role and school membership are re-checked;
        // the helper returns a null user exactly when it returns an error.
        var (user, error) = await AuthorizeSchoolAdminAsync(principal, schoolId, cancellationToken);
        if (user == null)
            return Result<AdminContactAuthorizationDto>.Failure(error!);

        // On failure the confirmation service's own errors are passed through and no token row is
        // created.
        var verification = await _confirmation.VerifyCodeAsync(schoolId, PayrollConfirmationAction.ChangeAdminContact, null, code, cancellationToken);
        if (!verification.Succeeded)
            return Result<AdminContactAuthorizationDto>.Failure(verification.Errors);

        // The raw token goes back to the caller only, and the row keeps its hash, so
        // RequestNewContactCodeAsync must hash the presented token the same way to find it.
        var token = NewToken();
        _db.SchoolAdminContactChangeAuthorizations.Add(new SchoolAdminContactChangeAuthorization
        {
            SchoolId = schoolId,
            AuthorizedByUserId = user.Id,
            TokenHash = SecureCodeGenerator.Hash(token),
            ExpiresAt = DateTimeOffset.UtcNow.Add(AuthorizationTokenLifetime),
        });
        // The authorization row is persisted before the token is returned, so step 3 can find a
        // match for it.
        await _db.SaveChangesAsync(cancellationToken);

        return Result<AdminContactAuthorizationDto>.Success(new AdminContactAuthorizationDto { AuthorizationToken = token });
    }

    /// <summary>
    /// Step 3. Sends a code to whichever replacement contact(s) the admin entered. When the
    /// school already HAS a contact on file (i.e. not a school's first time), also requires the
    /// token from <see cref="VerifyOldContactCodeAsync"/> - consumed here. At least one of
    /// <paramref name="newEmail"/>/<paramref name="newPhone"/> must be supplied.
    /// </summary>
    public async Task<Result> RequestNewContactCodeAsync(ClaimsPrincipal principal, Guid schoolId, string currentPassword, string? newEmail, string? newPhone, string? authorizationToken, CancellationToken cancellationToken = default)
    {
        // The password is required again here, on both the first-contact path and the change path.
        var (user, error) = await AuthorizeSchoolAdminAsync(principal, schoolId, cancellationToken, currentPassword);
        if (user == null)
            return Result.Failure(error!);

        // Either field alone is enough, and whitespace-only input counts as absent.
        if (string.IsNullOrWhiteSpace(newEmail) && string.IsNullOrWhiteSpace(newPhone))
            return Result.Failure("Enter an admin email or phone number.");

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school == null)
            return Result.Failure("School not found.");

        // Uses the same rule as RequestOldContactCodeAsync, so only a school with neither an email
        // nor a phone may skip the token.
        var isFirstContact = string.IsNullOrWhiteSpace(school.AdminEmail) && string.IsNullOrWhiteSpace(school.AdminPhone);
        if (!isFirstContact)
        {
            if (string.IsNullOrWhiteSpace(authorizationToken))
                return Result.Failure("Confirm the code sent to the current admin contact first.");

            // The token is trimmed before hashing, so surrounding whitespace from the client does
            // not break the match; the generated token contains no whitespace.
            var tokenHash = SecureCodeGenerator.Hash(authorizationToken.Trim());
            // Expired rows are filtered out, and if several rows share the hash, the newest by
            // CreatedAt is taken.
            var authorization = await _db.SchoolAdminContactChangeAuthorizations
                .Where(a => a.SchoolId == schoolId && a.TokenHash == tokenHash && a.ExpiresAt > DateTimeOffset.UtcNow)
                .OrderByDescending(a => a.CreatedAt)
                .FirstOrDefaultAsync(cancellationToken);
            if (authorization == null)
                return Result.Failure("That authorization has expired. Confirm the code sent to the current admin contact again.");

            // The removal is only staged here and is committed by the SaveChangesAsync below
            // together with the new pending row, which makes the token single-use.
            _db.SchoolAdminContactChangeAuthorizations.Remove(authorization);
        }

        // ExecuteDeleteAsync runs directly against the database, outside the change tracker, so
        // earlier pending changes for this school are gone before the new one is added. Only one
        // pending change per school remains, and codes sent earlier stop matching.
        await _db.PendingSchoolAdminContactChanges.Where(p => p.SchoolId == schoolId).ExecuteDeleteAsync(cancellationToken);

        // The plain six-digit code appears only in the outgoing messages; the row stores its hash.
        var code = SecureCodeGenerator.GenerateNumericCode(6);
        _db.PendingSchoolAdminContactChanges.Add(new PendingSchoolAdminContactChange
        {
            SchoolId = schoolId,
            RequestedByUserId = user.Id,
            NewEmail = string.IsNullOrWhiteSpace(newEmail) ? null : newEmail.Trim(),
            NewPhone = string.IsNullOrWhiteSpace(newPhone) ? null : newPhone.Trim(),
            CodeHash = SecureCodeGenerator.Hash(code),
            ExpiresAt = DateTimeOffset.UtcNow.Add(CodeLifetime),
        });
        // The pending row and any token removal are saved before any message is sent.
        await _db.SaveChangesAsync(cancellationToken);

        // When both fields are given, the same code goes to the email and to the phone, and either
        // copy confirms the change.
        if (!string.IsNullOrWhiteSpace(newEmail))
        {
            var html = SchoolEmails.AdminContactChangeCodeHtml(school.Name, newEmail, code);
            await _email.SendAsync(newEmail, school.Name, "Confirm your school's new admin contact", html, cancellationToken);
        }
        if (!string.IsNullOrWhiteSpace(newPhone))
        {
            var body = $"Renvovex: your code to confirm {school.Name}'s new admin contact is {code}. Expires in 10 minutes. If you did not request this, please ignore.";
            // The SMS goes through the platform SMS service, tagged with the school id and a
            // message-type label.
            await _sms.SendAsync(schoolId, new List<string> { newPhone }, body, messageType: "Admin Contact Confirmation", cancellationToken: cancellationToken);
        }

        return Result.Success();
    }

    /// <summary>
    /// Final step: finds the newest unexpired pending change whose code hash matches, copies its
    /// email and phone onto the school, deletes the pending row, then alerts the old and new
    /// contacts.
    /// </summary>
    public async Task<Result> ConfirmNewContactCodeAsync(ClaimsPrincipal principal, Guid schoolId, string code, CancellationToken cancellationToken = default)
    {
        // No password is asked for here; the matching code is what admits the change.
        var (_, error) = await AuthorizeSchoolAdminAsync(principal, schoolId, cancellationToken);
        if (error != null)
            return Result.Failure(error);

        if (string.IsNullOrWhiteSpace(code))
            return Result.Failure("Enter the confirmation code sent to the new admin contact.");

        // The code is trimmed before hashing, so " 123456 " matches a row stored from "123456".
        var codeHash = SecureCodeGenerator.Hash(code.Trim());
        var pending = await _db.PendingSchoolAdminContactChanges
            .Where(p => p.SchoolId == schoolId && p.CodeHash == codeHash && p.ExpiresAt > DateTimeOffset.UtcNow)
            .OrderByDescending(p => p.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);
        if (pending == null)
            return Result.Failure("Invalid or expired code.");

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school == null)
            return Result.Failure("School not found.");

        // The old values are captured before overwriting so the alert can also reach the outgoing
        // contact.
        var oldEmail = school.AdminEmail;
        var oldPhone = school.AdminPhone;
        // Both fields are replaced, so a pending change that holds only a new email sets
        // AdminPhone to null and the previous phone is dropped.
        school.AdminEmail = pending.NewEmail;
        school.AdminPhone = pending.NewPhone;
        _db.PendingSchoolAdminContactChanges.Remove(pending);
        // Alerts are sent only after this save, so they describe a committed change.
        await _db.SaveChangesAsync(cancellationToken);

        await NotifyContactChangedAsync(school, oldEmail, oldPhone, cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Platform-admin recovery - skips the identity-proof factor school admins use on themselves
    /// (nobody knows the school's current password/contact here), so it is the audited,
    /// high-trust path instead. The platform admin out-of-band verifies the caller really is
    /// school-affiliated (e.g. a call back to the school's publicly listed number) before calling
    /// this. Reports the reset to the platform notices inbox and notifies the outgoing/incoming
    /// contacts exactly like a self-service change does.
    /// </summary>
    public async Task<Result> ForceSetAsync(Guid schoolId, string? newEmail, string? newPhone, string verificationNote, Guid platformAdminId, CancellationToken cancellationToken = default)
    {
        // Uses the same check as the self-service path: at least one non-blank field.
        if (string.IsNullOrWhiteSpace(newEmail) && string.IsNullOrWhiteSpace(newPhone))
            return Result.Failure("Enter an admin email or phone number.");

        // The note must be at least 10 characters after trimming; it is copied into the audit
        // notice below.
        if (string.IsNullOrWhiteSpace(verificationNote) || verificationNote.Trim().Length < 10)
            return Result.Failure("Describe how you verified this school's identity before using this (e.g. the callback channel used).");

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school == null)
            return Result.Failure("School not found.");

        var oldEmail = school.AdminEmail;
        var oldPhone = school.AdminPhone;
        // As in ConfirmNewContactCodeAsync, both fields are overwritten, so omitting one clears
        // it.
        school.AdminEmail = string.IsNullOrWhiteSpace(newEmail) ? null : newEmail.Trim();
        school.AdminPhone = string.IsNullOrWhiteSpace(newPhone) ? null : newPhone.Trim();
        await _db.SaveChangesAsync(cancellationToken);

        // Contacts are alerted before the platform notice is sent.
        await NotifyContactChangedAsync(school, oldEmail, oldPhone, cancellationToken);

        // The summary shows the email if present, otherwise the phone, otherwise "(none)", for
        // both the old and new contact; for example, a null old email with a stored old phone
        // shows that phone.
        await _platformNotifier.NotifyAsync(
            "admin-contact.force-reset",
            $"Admin contact force-reset for {school.Name}",
            $"Platform admin {platformAdminId} reset {school.Name}'s admin contact from {oldEmail ?? oldPhone ?? "(none)"} to {school.AdminEmail ?? school.AdminPhone ?? "(none)"}. " +
            $"Verification: {verificationNote.Trim()}",
            schoolId,
            cancellationToken: cancellationToken);

        return Result.Success();
    }

    /// <summary>
    /// Step 1 of platform-admin identity verification (optional - used when a caller claims to
    /// act for a school but might not genuinely control that school's on-file contact). Sends a
    /// one-time code to whichever contact(s) a school ALREADY has on file, without this caller
    /// needing to know any secret first.
    /// </summary>
    public async Task<Result> RequestIdentityVerificationCodeAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        // Uses the same confirmation action as RequestOldContactCodeAsync, so the code goes to the
        // contacts currently on file; no principal or password is involved.
        return await _confirmation.RequestCodeAsync(schoolId, PayrollConfirmationAction.ChangeAdminContact, null, cancellationToken);
    }

    /// <summary>
    /// Step 2 - confirms (or denies) that the code alone was enough to reach this school's
    /// on-file contact. Always notifies the platform-wide notices inbox of the outcome, success
    /// or failure, so there is a visible audit trail either way - no silent probing.
    /// </summary>
    public async Task<Result> VerifyIdentityVerificationCodeAsync(Guid schoolId, string code, string? reason, Guid platformAdminId, CancellationToken cancellationToken = default)
    {
        // This result is returned unchanged after the notice, so the caller sees the confirmation
        // service's own success or errors.
        var verified = await _confirmation.VerifyCodeAsync(schoolId, PayrollConfirmationAction.ChangeAdminContact, null, code, cancellationToken);

        // A missing school does not stop the notice; the name falls back to "Unknown school".
        var school = await _db.Schools.AsNoTracking().FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        var schoolName = school?.Name ?? "Unknown school";
        // A blank reason adds nothing; otherwise the clause starts with a space so it follows the
        // preceding sentence.
        var reasonClause = string.IsNullOrWhiteSpace(reason) ? "" : $" Reason given: {reason.Trim()}";

        await _platformNotifier.NotifyAsync(
            "identity-verification.used",
            verified.Succeeded ? $"Identity verified for {schoolName}" : $"Identity verification FAILED for {schoolName}",
            verified.Succeeded
                ? $"Platform admin {platformAdminId} confirmed a caller controls {schoolName}'s on-file admin contact.{reasonClause}"
                : $"Platform admin {platformAdminId} entered an incorrect or expired code while trying to verify a caller's identity for {schoolName}.{reasonClause}",
            schoolId,
            cancellationToken: cancellationToken);

        return verified;
    }

    /// <summary>
    /// Sends alerts to the union of old and new contacts, with each address or number receiving one
    /// alert.
    /// </summary>
    private async Task NotifyContactChangedAsync(School school, string? oldEmail, string? oldPhone, CancellationToken cancellationToken)
    {
        var changedAt = DateTimeOffset.UtcNow;

        // Blank entries are dropped, values are trimmed, and duplicates are removed
        // case-insensitively, so an unchanged email gets one alert, not two.
        var emailRecipients = new[] { oldEmail, school.AdminEmail }
            .Where(e => !string.IsNullOrWhiteSpace(e))
            .Select(e => e!.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase);
        foreach (var recipient in emailRecipients)
        {
            // Every recipient gets the same body, and a null new email is passed as an empty
            // string.
            var html = SchoolEmails.AdminContactChangedAlertHtml(school.Name, oldEmail, school.AdminEmail ?? "", changedAt);
            await _email.SendAsync(recipient, school.Name, "Your school's admin contact was changed", html, cancellationToken);
        }

        // Phones are gathered into one list and sent in a single SMS call; if neither side has a
        // phone, nothing is sent.
        var smsRecipients = new[] { oldPhone, school.AdminPhone }
            .Where(p => !string.IsNullOrWhiteSpace(p))
            .Select(p => p!.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (smsRecipients.Count > 0)
        {
            var body = $"Renvovex: {school.Name}'s admin contact was just changed. If this wasn't you, contact support@schooladmin.example immediately.";
            await _sms.SendAsync(school.Id, smsRecipients, body, messageType: "Admin Contact Changed", cancellationToken: cancellationToken);
        }
    }

    /// <summary>
    /// Resolves the caller from the NameIdentifier claim, which must parse as a Guid, loads that
    /// school user, and requires membership in schoolId and the SchoolAdmin role. It returns either
    /// a user or an error, never both. The password is checked only when currentPassword is
    /// non-null, so an empty string is still checked while null skips the check.
    /// </summary>
    private async Task<(SchoolUser? User, string? Error)> AuthorizeSchoolAdminAsync(ClaimsPrincipal principal, Guid schoolId, CancellationToken cancellationToken, string? currentPassword = null)
    {
        var raw = principal.FindFirstValue(ClaimTypes.NameIdentifier);
        if (raw == null || !Guid.TryParse(raw, out var userId))
            return (null, "User not found.");

        var user = await _db.SchoolUsers.FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        // A user from another school gets the same "User not found." message as a missing user.
        if (user == null || user.SchoolId != schoolId)
            return (null, "User not found.");

        if (user.Role != SchoolUserRole.SchoolAdmin)
            return (null, "Only a School Admin can manage this school's admin contact.");

        if (currentPassword != null && !_accounts.VerifyPassword(user, currentPassword))
            return (null, "Current password is incorrect.");

        return (user, null);
    }

    /// <summary>
    /// Encodes 32 random bytes as base64url without padding: '+' and '/' become '-' and '_', and
    /// the single trailing '=' is removed, giving a 43-character string.
    /// </summary>
    private static string NewToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))
        .Replace('+', '-').Replace('/', '_').TrimEnd('=');

    /// <summary>
    /// Both lifetimes are 10 minutes, and the SMS text states the code lifetime as fixed wording,
    /// so changing CodeLifetime also means changing that text.
    /// </summary>
    private static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(10);
    private static readonly TimeSpan AuthorizationTokenLifetime = TimeSpan.FromMinutes(10);
}
