/*
 * Authenticates parents of students by phone number, either with a stored password or with a
 * six-digit one-time code sent by SMS, and builds the signed-in parent's profile. StartLoginAsync
 * decides which method applies and calls RequestOtpAsync only for parents without a password.
 * RequestOtpAsync replaces any earlier code with a newly hashed one and queues the SMS as a
 * Hangfire job. VerifyCodeAsync later checks and consumes that stored hash. GetMeAsync and
 * HasStudentAtSchoolAsync reach schools only through the parent-student link table, joining it to
 * students and then to schools.
 */
using Hangfire;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Parents;

/// <summary>
/// All state lives in the injected database context and resend throttle, so an instance holds no
/// per-request data between calls.
/// </summary>
public class ParentAuthService(
    IApplicationDbContext db,
    IBackgroundJobClient backgroundJobs,
    IHostEnvironment environment,
    IConfiguration config,
    IAppInformationService appInfo,
    IOtpResendThrottleService resendThrottle,
    IPasswordHasher<Parent> passwordHasher) : IParentAuthService
{
    private static readonly TimeSpan OtpLifetime = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Used as the per-phone window for the resend throttle, so a parent can get at most one code
    /// every 90 seconds.
    /// </summary>
    private static readonly TimeSpan ResendCooldown = TimeSpan.FromSeconds(90);

    /// <summary>
    /// Dev-only: parent portal OTPs in <see cref="IHostEnvironment.IsDevelopment"/> are always sent to this number.
    /// </summary>
    private const string DevelopmentTestPhoneNumber = "0200000000";

    public async Task<Parent?> FindByPhoneAsync(string phoneNumber, CancellationToken cancellationToken = default)
    {
        // Only surrounding whitespace is removed before an exact match, so other formatting
        // differences in the number will not match a stored parent.
        var phone = phoneNumber.Trim();
        return await db.Parents.FirstOrDefaultAsync(p => p.PhoneNumber == phone, cancellationToken);
    }

    public async Task<ParentOtpRequestResultDto> RequestOtpAsync(RequestParentOtpRequest request, CancellationToken cancellationToken = default)
    {
        // The expiry is computed once so that the stored row and the returned ExpiresAt hold the
        // same instant.
        var expiresAt = DateTimeOffset.UtcNow.Add(OtpLifetime);

        var parent = await FindByPhoneAsync(request.PhoneNumber, cancellationToken);
        if (parent is null)
            return new ParentOtpRequestResultDto { Outcome = ParentLoginRequestOutcome.NotFound };
        if (!parent.IsActive)
            return new ParentOtpRequestResultDto { Outcome = ParentLoginRequestOutcome.Inactive };

        // The throttle runs only after the existence and active checks, so unknown or inactive
        // numbers never start a cooldown. A non-null value is the number of seconds left and
        // yields TooSoon.
        var retryAfter = await resendThrottle.CheckAndMarkAsync($"login:{parent.PhoneNumber}", ResendCooldown, cancellationToken);
        if (retryAfter is not null)
            return new ParentOtpRequestResultDto { Outcome = ParentLoginRequestOutcome.TooSoon, RetryAfterSeconds = retryAfter };

        // This delete runs at once, outside SaveChanges, so at most one code per parent stays
        // pending after this method succeeds.
        await db.ParentOtpRequests.Where(o => o.ParentId == parent.Id).ExecuteDeleteAsync(cancellationToken);

        // Only the hash is persisted; the plain code exists only in memory and in the queued SMS
        // job.
        var code = SecureCodeGenerator.GenerateNumericCode(6);
        db.ParentOtpRequests.Add(new ParentOtpRequest
        {
            ParentId = parent.Id,
            CodeHash = SecureCodeGenerator.Hash(code),
            ExpiresAt = expiresAt
        });
        await db.SaveChangesAsync(cancellationToken);

        string recipient;
        if (environment.IsDevelopment())
        {
            recipient = DevelopmentTestPhoneNumber;
        }
        else
        {
            var testSchoolIds = TestAccountRedirect.GetTestSchoolIds(config);
            // The link query is skipped when no test schools are configured. Otherwise a parent
            // counts as a test account if any linked student belongs to a configured test school.
            var isTestAccount = testSchoolIds.Count > 0
                && await (from l in db.ParentStudents
                          where l.ParentId == parent.Id
                          join s in db.Students on l.StudentId equals s.Id
                          select s.SchoolId).AnyAsync(schoolId => testSchoolIds.Contains(schoolId), cancellationToken);
            var testPhone = config["App:TestAccountPhone"];
            // If the configured test phone is blank, a test account still receives the SMS on its
            // own number.
            recipient = isTestAccount && !string.IsNullOrWhiteSpace(testPhone) ? testPhone : parent.PhoneNumber;
        }

        // Hangfire serializes the call and its arguments, including the code, and runs it later.
        // CancellationToken.None is passed because the request's token would not apply once the
        // job runs in the background.
        backgroundJobs.Enqueue<IPlatformSmsService>(sms => sms.SendAsync(
            null,
            new List<string> { recipient },
            $"Your Renvovex parent portal login code is {code}. It expires in 5 minutes. " +
            $"For more information visit https://schoolportal.example/contact",
            "Parent Login OTP",
            CancellationToken.None));
        return new ParentOtpRequestResultDto
        {
            Outcome = ParentLoginRequestOutcome.Sent,
            ExpiresAt = expiresAt
        };
    }

    public async Task<ParentLoginStartResultDto> StartLoginAsync(RequestParentOtpRequest request, CancellationToken cancellationToken = default)
    {
        var parent = await FindByPhoneAsync(request.PhoneNumber, cancellationToken);
        if (parent is null)
            return new ParentLoginStartResultDto { Outcome = ParentLoginStartOutcome.NotFound };
        if (!parent.IsActive)
            return new ParentLoginStartResultDto { Outcome = ParentLoginStartOutcome.Inactive };
        // Password-enabled parents are never sent a code from this path.
        if (parent.IsPasswordEnabled)
            return new ParentLoginStartResultDto { Outcome = ParentLoginStartOutcome.PasswordRequired };

        var otp = await RequestOtpAsync(request, cancellationToken);
        // NotFound, Inactive and any other outcome from RequestOtpAsync all map to NotFound. This
        // happens, for example, if the parent was deactivated between the two lookups.
        return otp.Outcome switch
        {
            ParentLoginRequestOutcome.Sent => new ParentLoginStartResultDto
            {
                Outcome = ParentLoginStartOutcome.OtpSent,
                ExpiresAt = otp.ExpiresAt
            },
            ParentLoginRequestOutcome.TooSoon => new ParentLoginStartResultDto
            {
                Outcome = ParentLoginStartOutcome.TooSoon,
                RetryAfterSeconds = otp.RetryAfterSeconds
            },
            _ => new ParentLoginStartResultDto { Outcome = ParentLoginStartOutcome.NotFound }
        };
    }

    /// <summary>
    /// A parent with no password hash always fails. SuccessRehashNeeded counts as success, but the
    /// stored hash is not updated here.
    /// </summary>
    public bool VerifyPassword(Parent parent, string password) =>
        parent.PasswordHash is not null &&
        passwordHasher.VerifyHashedPassword(parent, parent.PasswordHash, password) is PasswordVerificationResult.Success or PasswordVerificationResult.SuccessRehashNeeded;

    public async Task<Result> VerifyCodeAsync(Parent parent, string code, CancellationToken cancellationToken = default)
    {
        // Only the newest code by CreatedAt is checked.
        var otp = await db.ParentOtpRequests
            .Where(o => o.ParentId == parent.Id)
            .OrderByDescending(o => o.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);

        // Expiry uses a strict comparison, so a code entered exactly at ExpiresAt is still
        // accepted.
        if (otp is null || otp.ExpiresAt < DateTimeOffset.UtcNow || otp.CodeHash != SecureCodeGenerator.Hash(code))
            return Result.Failure("Invalid or expired code.");

        // No attempt counter for parents — a wrong guess leaves the code fully intact
        // so the parent can enter the correct digits on the next attempt.
        db.ParentOtpRequests.Remove(otp);
        // Deleting the row on success makes each code single-use; a second call with the same code
        // fails.
        await db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    public async Task<ParentMeDto?> GetMeAsync(Guid parentId, Guid? portalSchoolId, CancellationToken cancellationToken = default)
    {
        // Returns null for an unknown parent id, and the result is not tracked because it is only
        // read.
        var parent = await db.Parents.AsNoTracking().FirstOrDefaultAsync(p => p.Id == parentId, cancellationToken);
        if (parent is null) return null;

        // Links to students at inactive schools are dropped here. When portalSchoolId is set, the
        // result is further limited to that one school.
        var linksQuery = from l in db.ParentStudents
                         where l.ParentId == parentId
                         join s in db.Students on l.StudentId equals s.Id
                         join sc in db.Schools.Include(s => s.PlanRef) on s.SchoolId equals sc.Id
                         where sc.IsActive
                         select new { l, s, School = sc };

        if (portalSchoolId is { } scopedSchoolId)
            linksQuery = linksQuery.Where(x => x.School.Id == scopedSchoolId);

        var links = await linksQuery.ToListAsync(cancellationToken);
        // Class names are loaded in one query for all linked students; a class id with no matching
        // room gives a null CurrentClassName.
        var classIds = links.Select(x => x.s.CurrentClassId).Distinct().ToList();
        var classNames = await db.ClassRooms.AsNoTracking()
            .Where(c => classIds.Contains(c.Id))
            .ToDictionaryAsync(c => c.Id, c => c.ClassName, cancellationToken);
        // Grace days are resolved once and reused for every school in the list.
        var graceDays = await SubscriptionGate.ResolveGraceDaysAsync(appInfo, config, cancellationToken);

        var students = links.Select(x => new ParentMeStudentDto
        {
            StudentId = x.s.Id,
            FirstName = x.s.FirstName,
            LastName = x.s.LastName,
            AdmissionNumber = x.s.AdmissionNumber,
            Relationship = x.l.Relationship,
            Gender = x.s.Gender,
            ImageUrl = x.s.ImageUrl,
            CurrentClassName = classNames.GetValueOrDefault(x.s.CurrentClassId),
            School = new ParentMeStudentSchoolDto
            {
                Id = x.School.Id,
                Name = x.School.Name,
                Slug = x.School.Slug,
                LogoUrl = x.School.LogoUrl,
                CollectFees = x.School.CollectFees,
                PassCollectionFeesTaxToParent = x.School.PaystackPassFeesToParent,
                PortalAvailable = !SubscriptionGate.IsExpired(x.School.SubscriptionEndsAt, graceDays),
                PortalEnabled = x.School.GetEffectiveLimits().ParentPortalEnabled
            }
        }).ToList();

        return new ParentMeDto
        {
            Id = parent.Id,
            Name = parent.Name,
            PhoneNumber = parent.PhoneNumber,
            Email = parent.Email,
            IsPasswordEnabled = parent.IsPasswordEnabled,
            Students = students
        };
    }

    /// <summary>
    /// Returns true only if the school exists, is active, its effective plan limits allow the
    /// parent portal, and at least one student linked to the parent is enrolled there.
    /// </summary>
    public async Task<bool> HasStudentAtSchoolAsync(Guid parentId, Guid schoolId, CancellationToken cancellationToken = default)
    {
        // Must be an active school whose subscription entitles it to the parent portal.
        var school = await db.Schools
            .Include(s => s.PlanRef)
            .FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        // Failing any school check returns early, before the link query runs.
        if (school is null || !school.IsActive || !school.GetEffectiveLimits().ParentPortalEnabled)
            return false;

        return await (from l in db.ParentStudents
                      where l.ParentId == parentId
                      join s in db.Students on l.StudentId equals s.Id
                      where s.SchoolId == schoolId
                      select s).AnyAsync(cancellationToken);
    }
}
