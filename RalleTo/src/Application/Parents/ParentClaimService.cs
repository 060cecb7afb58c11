/*
 * Runs a two-step phone verification that lets a parent claim a student for the parent portal.
 * RequestOtpAsync throttles by phone, asks the matcher to tie the admission number and phone to a
 * student contact, replaces any pending claim row for that student and trimmed phone with a hashed
 * six-digit code, and queues the SMS through Hangfire. VerifyOtpAsync repeats the same match,
 * checks the newest row's hash and expiry, then finds or creates the Parent by phone and links it
 * to the student. The two calls share state only through ParentClaimRequests rows keyed by student
 * and trimmed phone, so verification needs the same admission number and phone that requested the
 * code.
 */
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Parents;

/// <summary>
/// Raw portal input: the service trims PhoneNumber before using it in keys and queries, while
/// AdmissionNumber goes to the matcher unchanged.
/// </summary>
public record ClaimStudentOtpRequest
{
    public string AdmissionNumber { get; init; } = string.Empty;
    public string PhoneNumber { get; init; } = string.Empty;
}

public record VerifyClaimOtpRequest
{
    public string AdmissionNumber { get; init; } = string.Empty;
    public string PhoneNumber { get; init; } = string.Empty;
    public string Code { get; init; } = string.Empty;
    public bool RememberMe { get; init; }
}

/// <summary>
/// Phone-is-identity auth for the parent portal: a parent proves a phone by entering the student's
/// admission number, gets an OTP, and verifying creates/links the Parent.
/// </summary>
public class ParentClaimService : IParentClaimService
{
    // In development every code is texted to this test number.
    private const string DevelopmentTestPhoneNumber = "0555000000";
    /// <summary>
    /// The SMS text states five minutes as a literal, so changing this lifetime also means changing
    /// the message.
    /// </summary>
    private static readonly TimeSpan OtpLifetime = TimeSpan.FromMinutes(5);

    // Cooldown between OTP sends per contact phone, across all students.
    private static readonly TimeSpan ResendCooldown = TimeSpan.FromSeconds(90);

    private readonly IApplicationDbContext _db;
    private readonly IBackgroundJobClient _backgroundJobs;
    private readonly IEmailSender _email;
    private readonly IHostEnvironment _environment;
    private readonly IConfiguration _config;
    private readonly ILogger<ParentClaimService> _logger;
    private readonly IOtpResendThrottleService _resendThrottle;
    private readonly IParentStudentMatchService _matcher;

    public ParentClaimService(IApplicationDbContext db, IBackgroundJobClient backgroundJobs, IEmailSender email,
        IHostEnvironment environment, IConfiguration config, ILogger<ParentClaimService> logger,
        IOtpResendThrottleService resendThrottle, IParentStudentMatchService matcher)
    {
        _db = db;
        _backgroundJobs = backgroundJobs;
        _email = email;
        _environment = environment;
        _config = config;
        _logger = logger;
        _resendThrottle = resendThrottle;
        _matcher = matcher;
    }

    /// <summary>
    /// A matched and an unmatched admission number both return only ExpiresAt, so the caller cannot
    /// tell whether a student was found; only a throttled call differs, returning
    /// RetryAfterSeconds.
    /// </summary>
    public async Task<ParentOtpRequestResultDto> RequestOtpAsync(ClaimStudentOtpRequest request, CancellationToken cancellationToken = default)
    {
        // Resending is gated per contact phone, across ALL students, before student lookup: no
        // enumeration oracle, and no slip-through by entering a sibling's admission number.
        var retry = await _resendThrottle.CheckAndMarkAsync("claim:" + request.PhoneNumber.Trim(), ResendCooldown, cancellationToken);
        // A non-null retry ends the call before the matcher runs, so no claim row or SMS is
        // created.
        if (retry is not null)
            return new ParentOtpRequestResultDto { RetryAfterSeconds = retry };

        var expiresAt = DateTimeOffset.UtcNow.Add(OtpLifetime);
        var match = await _matcher.FindMatchAsync(request.AdmissionNumber, request.PhoneNumber, cancellationToken);
        if (match is null)
            return new ParentOtpRequestResultDto { ExpiresAt = expiresAt };

        var (studentId, schoolId, contactName, relationship) = match;
        var phone = request.PhoneNumber.Trim();
        // ExecuteDeleteAsync runs at once against the database, outside the later SaveChanges,
        // removing earlier pending codes for this student and phone. After the cooldown, a second
        // request therefore invalidates the first code.
        await _db.ParentClaimRequests.Where(c => c.StudentId == studentId && c.PhoneNumber == phone).ExecuteDeleteAsync(cancellationToken);
        // Only the hash is stored; the plain code is kept only in memory and in the queued SMS
        // job.
        var code = SecureCodeGenerator.GenerateNumericCode(6);
        _db.ParentClaimRequests.Add(new ParentClaimRequest
        {
            StudentId = studentId,
            PhoneNumber = phone,
            ContactName = contactName,
            Relationship = relationship,
            CodeHash = SecureCodeGenerator.Hash(code),
            ExpiresAt = expiresAt
        });
        await _db.SaveChangesAsync(cancellationToken);

        // In development every code goes to the fixed test number; otherwise TestAccountRedirect
        // chooses the destination from configuration, the school and the trimmed phone.
        var to = _environment.IsDevelopment() ? DevelopmentTestPhoneNumber : TestAccountRedirect.ResolvePhone(_config, schoolId, phone);
        // The job runs after this request has ended, so it is given CancellationToken.None instead
        // of the request's token.
        _backgroundJobs.Enqueue<IPlatformSmsService>(sms => sms.SendAsync(schoolId, new List<string> { to }, string.Format("Your Renvovex parent portal verification code is {0}. It expires in 5 minutes.", code), "Parent Claim OTP", CancellationToken.None));

        return new ParentOtpRequestResultDto { ExpiresAt = expiresAt };
    }

    /// <summary>
    /// A failed match, a missing row, an expired row and a wrong code all return the same message,
    /// so the response does not reveal which check failed.
    /// </summary>
    public async Task<Result<Parent>> VerifyOtpAsync(VerifyClaimOtpRequest request, CancellationToken cancellationToken = default)
    {
        // Same fuzzy chain as request, so the account that was asked for is the account verified.
        var match = await _matcher.FindMatchAsync(request.AdmissionNumber, request.PhoneNumber, cancellationToken);
        if (match is null)
            return Result<Parent>.Failure("Invalid or expired code.");

        var (studentId, schoolId, contactName, relationship) = match;
        var phone = request.PhoneNumber.Trim();
        // Newest by CreatedAt; after the delete in RequestOtpAsync there is normally just one row.
        var claimRequest = await _db.ParentClaimRequests
            .Where(c => c.StudentId == studentId && c.PhoneNumber == phone)
            .OrderByDescending(c => c.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);

        // The code is hashed the same way as when it was stored; a row whose ExpiresAt equals the
        // current instant still passes.
        if (claimRequest is null || claimRequest.ExpiresAt < DateTimeOffset.UtcNow || claimRequest.CodeHash != SecureCodeGenerator.Hash(request.Code))
            return Result<Parent>.Failure("Invalid or expired code.");

        // The removal is only tracked here and is written by the SaveChanges below; the
        // inactive-account return skips that save, so the claim row stays.
        _db.ParentClaimRequests.Remove(claimRequest);

        // One parent per phone, platform-wide: sign in by phone or create it on first use.
        var parent = await _db.Parents.FirstOrDefaultAsync(p => p.PhoneNumber == phone, cancellationToken);
        if (parent is { IsActive: false })
            return Result<Parent>.Failure("Your account is inactive. Please contact your school administrator.");
        // Captured before creation so the school alert can say whether this is a brand-new
        // account.
        var isNewParentAccount = parent is null;
        if (parent is null)
        {
            // The new account takes its name from the matched student contact.
            parent = new Parent { Name = contactName, PhoneNumber = phone, Source = ParentSource.System, Actor = "System" };
            _db.Parents.Add(parent);
        }

        // Stops a duplicate link when a parent who is already linked signs in again.
        var alreadyLinked = await _db.ParentStudents.AnyAsync(l => l.ParentId == parent.Id && l.StudentId == studentId, cancellationToken);
        if (!alreadyLinked)
        {
            _db.ParentStudents.Add(new ParentStudent { ParentId = parent.Id, StudentId = studentId, Relationship = relationship });
        }

        // This one save writes the claim removal, any new parent and any new link together.
        await _db.SaveChangesAsync(cancellationToken);

        // Only a new link is reported to the school — re-opening the app is not suspicious.
        if (!alreadyLinked)
            await SendSchoolSignupAlertAsync(schoolId, studentId, parent, relationship, isNewParentAccount, cancellationToken);

        return Result<Parent>.Success(parent);
    }

    // Alert to the school that someone claimed this student through the portal. A failure here
    // must never fail a verification that already succeeded.
    private async Task SendSchoolSignupAlertAsync(Guid schoolId, Guid studentId, Parent parent, string relationship, bool isNewParentAccount, CancellationToken cancellationToken)
    {
        try
        {
            var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
            // With no school or no notification address the alert is skipped without logging.
            if (school is null || string.IsNullOrWhiteSpace(school.NotificationEmail))
                return;

            // Falls back to "a student" when no student row is found, so the subject and body
            // still read.
            var studentName = await _db.Students.Where(s => s.Id == studentId).Select(s => s.FirstName + " " + s.LastName).FirstOrDefaultAsync(cancellationToken)
                ?? "a student";

            var html = SchoolEmails.ParentSignupAlertHtml(school.Name, parent.Name, parent.PhoneNumber, studentName, relationship, isNewParentAccount);
            await _email.SendAsync(school.NotificationEmail, null, "Parent portal: " + parent.Name + " linked to " + studentName, html, cancellationToken);
        }
        catch (Exception ex)
        {
            // Every exception is logged and swallowed, so VerifyOtpAsync still returns Success.
            _logger.LogError(ex, "Failed to send parent-signup alert for school {SchoolId}, student {StudentId}.", schoolId, studentId);
        }
    }
}
