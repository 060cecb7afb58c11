/*
 * Links a school to its Assess organisation through a one-time code, then issues short-lived
 * handoff codes to staff who have access. StartAsync creates or reuses the school's
 * AssessOrganization row, stores only a hash of a six-digit code with its expiry, and sends the
 * plain code by email, by SMS or by both. VerifyAsync checks that hash and counts wrong tries. On
 * a match it approves the organisation and sets its billing. CreateHandoffAsync works only after
 * approval and stores a hashed random code tied to an org user. Both use EnsureOrgUserAsync, which
 * adds the user without saving, so the caller's own SaveChangesAsync persists it.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Constants;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Assess;

public class AssessSchoolLinkService : IAssessSchoolLinkService
{
    /// <summary>
    /// Expiry window for a link code; the SMS text states the same ten minutes in its own string,
    /// so the two must change together.
    /// </summary>
    private static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(10);
    /// <summary>
    /// Minimum gap between code requests, applied per school through the throttle key in
    /// StartAsync.
    /// </summary>
    private static readonly TimeSpan ResendCooldown = TimeSpan.FromSeconds(60);
    /// <summary>
    /// Per-school gap between verify attempts, which slows repeated guesses on top of the
    /// failed-attempt cap.
    /// </summary>
    private static readonly TimeSpan VerifyCooldown = TimeSpan.FromSeconds(2);
    private static readonly TimeSpan HandoffLifetime = TimeSpan.FromMinutes(2);
    /// <summary>
    /// Once this many wrong codes are entered, the stored hash is cleared and a new code must be
    /// requested.
    /// </summary>
    private const int MaxFailedAttempts = 5;

    private readonly IApplicationDbContext _db;
    private readonly IEmailSender _email;
    private readonly IPlatformSmsService _sms;
    private readonly IOtpResendThrottleService _throttle;

    public AssessSchoolLinkService(IApplicationDbContext db, IEmailSender email, IPlatformSmsService sms, IOtpResendThrottleService throttle)
    {
        _db = db;
        _email = email;
        _sms = sms;
        _throttle = throttle;
    }

    /// <summary>
    /// Returns an empty DTO when the school is missing; otherwise it derives a state from the
    /// organisation row and masks the resolved contacts into hints.
    /// </summary>
    public async Task<AssessSchoolLinkStatusDto> GetStatusAsync(Guid schoolId, Guid actingSchoolUserId, CancellationToken cancellationToken = default)
    {
        var school = await LoadSchoolAsync(schoolId, cancellationToken);
        if (school is null) return new AssessSchoolLinkStatusDto();

        var (email, phone) = await ResolveContactAsync(school, cancellationToken);
        var org = await _db.AssessOrganizations.AsNoTracking().FirstOrDefaultAsync(o => o.SchoolId == schoolId, cancellationToken);
        var plan = await AssessStartingPlan.FindAsync(_db, cancellationToken);

        // A row that is neither approved nor suspended counts as AwaitingCode only while a hash
        // exists and its expiry is still ahead; a cleared or expired code reads as NotLinked, so
        // the admin can start again.
        var state = org switch
        {
            null => "NotLinked",
            { Status: AssessOrganizationStatus.Approved } => "Linked",
            { Status: AssessOrganizationStatus.Suspended } => "Suspended",
            _ => org.LinkCodeHash is not null && org.LinkCodeExpiresAt > DateTimeOffset.UtcNow ? "AwaitingCode" : "NotLinked"
        };

        // CanLink is true for exactly the states StartAsync accepts. The trial limits come from
        // the starting plan and are null when no plan is found.
        return new AssessSchoolLinkStatusDto
        {
            State = state,
            IncludedInPlan = school.GetEffectiveLimits().AssessEnabled,
            ContactEmailHint = MaskEmail(email),
            ContactPhoneHint = MaskPhone(phone),
            HasContact = email is not null || phone is not null,
            CanLink = state is "NotLinked" or "AwaitingCode",
            IsAdmin = await IsSchoolAdminAsync(schoolId, actingSchoolUserId, cancellationToken),
            HasAccess = await CanOpenAssessAsync(schoolId, actingSchoolUserId, cancellationToken),
            TrialMaxPapers = plan?.MaxPapers,
            TrialMaxSittings = plan?.MaxSittings,
        };
    }

    /// <summary>
    /// Checks run before the throttle is marked, so a request rejected for permission, school,
    /// contact or existing link does not use up the 60-second window.
    /// </summary>
    public async Task<Result<AssessSchoolLinkStartedDto>> StartAsync(Guid schoolId, Guid actingSchoolUserId, CancellationToken cancellationToken = default)
    {
        if (!await IsSchoolAdminAsync(schoolId, actingSchoolUserId, cancellationToken))
            return Result<AssessSchoolLinkStartedDto>.Failure("Only a school admin can link the school to Renvovex Assess.");

        var school = await LoadSchoolAsync(schoolId, cancellationToken);
        if (school is null)
            return Result<AssessSchoolLinkStartedDto>.Failure("School not found.");

        var (email, phone) = await ResolveContactAsync(school, cancellationToken);
        if (email is null && phone is null)
            return Result<AssessSchoolLinkStartedDto>.Failure("Your school has no admin email or phone on file, so we cannot send a code. Please contact Renvovex support.");

        var org = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.SchoolId == schoolId, cancellationToken);
        // Approved and suspended rows both block a new code; only a missing or pending row goes
        // on.
        if (org is { Status: AssessOrganizationStatus.Approved or AssessOrganizationStatus.Suspended })
            return Result<AssessSchoolLinkStartedDto>.Failure("Your school is already linked to Renvovex Assess.");

        // The key holds only the school id, so two admins of the same school share one cooldown.
        var cooldown = await _throttle.CheckAndMarkAsync($"assess-link:{schoolId}", ResendCooldown, cancellationToken);
        if (cooldown is not null) return Result<AssessSchoolLinkStartedDto>.Failure($"Please wait {cooldown}s before requesting another code.");

        if (org is null)
        {
            org = new AssessOrganization { Name = school.Name, Slug = school.Slug, SchoolId = school.Id, Status = AssessOrganizationStatus.Pending };
            _db.AssessOrganizations.Add(org);
        }

        // A fresh code replaces any earlier hash and resets the failed-attempt counter, so a
        // previously sent code stops matching.
        var code = SecureCodeGenerator.GenerateNumericCode(6);
        org.LinkCodeHash = SecureCodeGenerator.Hash(code);
        org.LinkCodeExpiresAt = DateTimeOffset.UtcNow.Add(CodeLifetime);
        org.LinkFailedAttempts = 0;
        // Saved before sending so the code can be verified as soon as it arrives; the stored code
        // remains even if a send call later throws.
        await _db.SaveChangesAsync(cancellationToken);

        if (email is not null)
            await _email.SendAsync(email, null, $"Confirm linking {school.Name} to Renvovex Assess", AssessEmails.SchoolLinkVerificationHtml(school.Name, code), cancellationToken);

        // SMS goes out only when AssessPhone.CanSms accepts the number; when both contacts exist,
        // the same code goes to both.
        if (AssessPhone.CanSms(phone))
            await _sms.SendAsync(school.Id, [phone!], $"Your Renvovex Assess link code for {school.Name} is {code}. It expires in 10 minutes.", "Assess School Link Verification", cancellationToken);

        return Result<AssessSchoolLinkStartedDto>.Success(new AssessSchoolLinkStartedDto
        {
            SentToEmail = MaskEmail(email),
            SentToPhone = MaskPhone(phone),
            ExpiresAt = org.LinkCodeExpiresAt!.Value,
        });
    }

    public async Task<Result> VerifyAsync(Guid schoolId, Guid actingSchoolUserId, string code, CancellationToken cancellationToken = default)
    {
        if (!await IsSchoolAdminAsync(schoolId, actingSchoolUserId, cancellationToken))
            return Result.Failure("Only a school admin can link the school to Renvovex Assess.");

        var cooldown = await _throttle.CheckAndMarkAsync($"assess-link-verify:{schoolId}", VerifyCooldown, cancellationToken);
        if (cooldown is not null) return Result.Failure("Please wait a moment before trying again.");

        var org = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.SchoolId == schoolId, cancellationToken);
        // One message covers a missing row, a non-pending status, and a cleared or expired code.
        if (org is null || org.Status != AssessOrganizationStatus.Pending || org.LinkCodeHash is null || org.LinkCodeExpiresAt < DateTimeOffset.UtcNow)
            return Result.Failure("Invalid or expired code. Request a new one.");

        // Input is trimmed before hashing, so surrounding spaces still match; only hashes are
        // compared.
        if (org.LinkCodeHash != SecureCodeGenerator.Hash(code.Trim()))
        {
            // Example: after four earlier misses, this miss makes five, which reaches
            // MaxFailedAttempts and wipes the code.
            org.LinkFailedAttempts++;
            if (org.LinkFailedAttempts >= MaxFailedAttempts)
            {
                org.LinkCodeHash = null;
                org.LinkCodeExpiresAt = null;
                await _db.SaveChangesAsync(cancellationToken);
                return Result.Failure("Too many wrong codes. Request a new one.");
            }
            await _db.SaveChangesAsync(cancellationToken);
            return Result.Failure("Invalid or expired code.");
        }

        var school = await LoadSchoolAsync(schoolId, cancellationToken);
        if (school is null) return Result.Failure("School not found.");

        // The new org user is only tracked at this point; the save below persists it together with
        // the approval.
        var (orgUser, error) = await EnsureOrgUserAsync(org, actingSchoolUserId, cancellationToken);
        if (error is not null) return Result.Failure(error);

        org.Status = AssessOrganizationStatus.Approved;
        org.LinkCodeHash = null;
        org.LinkCodeExpiresAt = null;
        org.ReviewedAt = DateTimeOffset.UtcNow;
        org.ReviewedBy = "school admin contact";

        // Schools whose effective limits already enable Assess are billed through that plan.
        // Others get a 14-day trial whose plan id is null when no starting plan is found.
        if (school.GetEffectiveLimits().AssessEnabled)
        {
            org.BillingSource = AssessBillingSource.SchoolEnterprisePlan;
        }
        else
        {
            org.BillingSource = AssessBillingSource.AssessSubscription;
            org.SubscriptionStatus = AssessSubscriptionStatus.Trial;
            org.TrialEndsAt = DateTimeOffset.UtcNow.AddDays(14);
            org.AssessPlanId = (await AssessStartingPlan.FindAsync(_db, cancellationToken))?.Id;
        }

        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    public async Task<Result<AssessHandoffDto>> CreateHandoffAsync(Guid schoolId, Guid actingSchoolUserId, CancellationToken cancellationToken = default)
    {
        if (!await CanOpenAssessAsync(schoolId, actingSchoolUserId, cancellationToken))
            return Result<AssessHandoffDto>.Failure("You do not have access to Renvovex Assess. Ask your school admin to grant it under Users & Permissions.");

        var org = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.SchoolId == schoolId, cancellationToken);
        if (org is null || org.Status != AssessOrganizationStatus.Approved)
            return Result<AssessHandoffDto>.Failure("Your school is not linked to Renvovex Assess yet.");

        var (orgUser, error) = await EnsureOrgUserAsync(org, actingSchoolUserId, cancellationToken);
        if (error is not null) return Result<AssessHandoffDto>.Failure(error);

        // 32 random bytes in URL-safe base64 with the padding stripped give a 43-character code.
        // Only its hash is stored, and the plain value is returned once.
        var code = Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32))
            .TrimEnd('=').Replace('+', '-').Replace('/', '_');

        _db.AssessHandoffCodes.Add(new AssessHandoffCode
        {
            CodeHash = SecureCodeGenerator.Hash(code),
            AssessOrgUserId = orgUser!.Id,
            ExpiresAt = DateTimeOffset.UtcNow.Add(HandoffLifetime),
        });

        // Codes that expired more than a day ago are removed in the same save that adds the new
        // code.
        var cutoff = DateTimeOffset.UtcNow.AddDays(-1);
        var expired = await _db.AssessHandoffCodes.Where(c => c.ExpiresAt < cutoff).ToListAsync(cancellationToken);
        _db.AssessHandoffCodes.RemoveRange(expired);
        await _db.SaveChangesAsync(cancellationToken);

        return Result<AssessHandoffDto>.Success(new AssessHandoffDto { Code = code });
    }

    /// <summary>
    /// Returns the existing org user for this school user, or an error if that user is inactive.
    /// Otherwise it builds and adds a new one without saving, leaving persistence to the caller.
    /// </summary>
    private async Task<(AssessOrgUser? OrgUser, string? Error)> EnsureOrgUserAsync(AssessOrganization org, Guid schoolUserId, CancellationToken cancellationToken)
    {
        var existing = await _db.AssessOrgUsers.FirstOrDefaultAsync(u => u.SchoolUserId == schoolUserId, cancellationToken);
        if (existing is not null) return existing.IsActive ? (existing, null) : (null, "Your Renvovex Assess access has been turned off. Please contact your school admin.");

        // FirstAsync throws when no school user row has this id.
        var schoolUser = await _db.SchoolUsers.AsNoTracking().FirstAsync(u => u.Id == schoolUserId, cancellationToken);
        // Email is stored trimmed and lower-cased, and the duplicate check below compares this
        // normalised form.
        var email = schoolUser.Email.Trim().ToLowerInvariant();

        if (await _db.AssessOrgUsers.AnyAsync(u => u.OrganizationId == org.Id && u.Email == email, cancellationToken))
            return (null, "Your email is already used by another person in this organisation. Please contact Renvovex support.");

        // Ownership is considered only for a school admin, and only while the organisation has no
        // owner yet.
        var isOwner = schoolUser.Role == SchoolUserRole.SchoolAdmin
            && !await _db.AssessOrgUsers.AnyAsync(u => u.OrganizationId == org.Id && u.Role == AssessOrgRole.Owner, cancellationToken);

        if (isOwner)
        {
            // Only the earliest active school admin becomes owner.
            var owner = await _db.SchoolUsers.AsNoTracking()
                .Where(u => u.SchoolId == schoolUser.SchoolId && u.IsActive && u.Role == SchoolUserRole.SchoolAdmin)
                .OrderBy(u => u.CreatedAt).Select(u => u.Id).FirstAsync(cancellationToken);
            // Among eligible admins, only the earliest-created active school admin of the school
            // becomes owner; a later admin falls through to Admin.
            isOwner = owner == schoolUserId;
        }

        // Roles are chosen in order: Owner, then Admin for other school admins, then Staff.
        var orgUser = new AssessOrgUser
        {
            OrganizationId = org.Id,
            SchoolUserId = schoolUserId,
            Email = email,
            Name = schoolUser.Name,
            Phone = schoolUser.PhoneNumber,
            Role = isOwner ? AssessOrgRole.Owner : schoolUser.Role == SchoolUserRole.SchoolAdmin ? AssessOrgRole.Admin : AssessOrgRole.Staff,
        };
        _db.AssessOrgUsers.Add(orgUser);
        return (orgUser, null);
    }

    /// <summary>
    /// Requires the user to belong to this school, be active and hold the SchoolAdmin role.
    /// </summary>
    private Task<bool> IsSchoolAdminAsync(Guid schoolId, Guid schoolUserId, CancellationToken cancellationToken) =>
        _db.SchoolUsers.AnyAsync(u => u.Id == schoolUserId && u.SchoolId == schoolId && u.IsActive && u.Role == SchoolUserRole.SchoolAdmin, cancellationToken);

    private async Task<bool> CanOpenAssessAsync(Guid schoolId, Guid schoolUserId, CancellationToken cancellationToken)
    {
        var user = await _db.SchoolUsers.AsNoTracking()
            .Where(u => u.Id == schoolUserId && u.SchoolId == schoolId && u.IsActive)
            .Select(u => new { u.Role, u.Permissions })
            .FirstOrDefaultAsync(cancellationToken);
        // Passes fixed org-side arguments with the user's own role and permissions and uses only
        // the Active flag of the result; a user not found in this school gets false.
        return user is not null && AssessPermissions.Resolve(true, AssessOrgRole.Staff, schoolUserId, true, user.Role, user.Permissions).Active;
    }

    private Task<School?> LoadSchoolAsync(Guid schoolId, CancellationToken cancellationToken) =>
        _db.Schools.Include(s => s.PlanRef).FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);

    /// <summary>
    /// Each contact falls back separately to the earliest-created active school admin. For example,
    /// a school with an admin email but a blank phone keeps that email and takes the phone from
    /// that admin.
    /// </summary>
    private async Task<(string? Email, string? Phone)> ResolveContactAsync(School school, CancellationToken cancellationToken)
    {
        var email = Clean(school.AdminEmail);
        var phone = Clean(school.AdminPhone);
        if (email is not null && phone is not null) return (email, phone);

        var admin = await _db.SchoolUsers.AsNoTracking()
            .Where(u => u.SchoolId == school.Id && u.IsActive && u.Role == SchoolUserRole.SchoolAdmin)
            .OrderBy(u => u.CreatedAt)
            .Select(u => new { u.Email, u.PhoneNumber })
            .FirstOrDefaultAsync(cancellationToken);

        return (email ?? Clean(admin?.Email), phone ?? Clean(admin?.PhoneNumber));
    }

    /// <summary>
    /// Blank or whitespace-only values become null so they count as missing contacts.
    /// </summary>
    private static string? Clean(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    private static string? MaskEmail(string? email)
    {
        if (email is null) return null;
        var at = email.IndexOf('@');
        return at <= 1 ? email : $"{email[0]}***{email[at..]}";
    }

    /// <summary>
    /// Stars replace all but the last three characters, so a ten-character number becomes seven
    /// stars followed by its final three digits.
    /// </summary>
    private static string? MaskPhone(string? phone) =>
        phone is { Length: >= 4 } ? new string('*', phone.Length - 3) + phone[^3..] : phone;
}
