/*
 * Runs a two-step, code-confirmed flow that lets a school schedule deletion of its account and
 * later cancel that schedule. The start methods check preconditions and send a six-digit code by
 * email and/or SMS, storing only its hash with a ten-minute expiry. The confirm methods consume a
 * matching unexpired code and then change state. Confirming a request creates a pending deletion
 * 30 days out, deactivates the school and bumps its auth epoch. Cancelling marks the newest
 * cancellable request cancelled and reactivates the school. Codes for requesting and for
 * cancelling are kept apart by the IsCancellation flag, so each confirm call needs a code from the
 * matching start call.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Application.Identity;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;
using Microsoft.Extensions.Configuration;

namespace RalleTo.Application.SchoolDeletion;

public class SchoolDeletionService : ISchoolDeletionService
{
    /// <summary>
    /// Both SMS texts state a 10-minute expiry in plain words, so changing this lifetime leaves
    /// that wording out of step.
    /// </summary>
    private static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(10);
    private const string NoContactMessage =
        "This school has no contact email or phone number on file. Add one in School Settings before requesting deletion.";

    private readonly IApplicationDbContext _db;
    private readonly IActivityLogger _activity;
    private readonly IEmailSender _email;
    private readonly IPlatformSmsService _sms;
    private readonly IConfiguration _config;
    private readonly IAppInformationService _appInfo;
    private readonly IAuthEpochService _epochs;

    public SchoolDeletionService(IApplicationDbContext db, IActivityLogger activity, IEmailSender email, IPlatformSmsService sms, IConfiguration config, IAppInformationService appInfo, IAuthEpochService epochs)
    {
        _db = db;
        _activity = activity;
        _email = email;
        _sms = sms;
        _config = config;
        _appInfo = appInfo;
        _epochs = epochs;
    }

    /// <summary>
    /// The link is the school's admin desk origin followed by "/deletion-cancel/" and the slug,
    /// which is why the cancel methods look schools up by slug rather than by id.
    /// </summary>
    private async Task<string> BuildCancelUrlAsync(School school, CancellationToken cancellationToken) =>
        await SchoolUrlBuilder.BuildAdminDeskOriginAsync(school, _config, _appInfo, cancellationToken) + "/deletion-cancel/" + school.Slug;

    /// <summary>
    /// Only issues a code; no deletion request exists until ConfirmRequestAsync succeeds, so a
    /// second pending request is rejected here and again at confirm time.
    /// </summary>
    public async Task<Result> StartRequestAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        if (await _db.SchoolDeletionRequests.AnyAsync(d => d.SchoolId == schoolId && d.Status == DeletionRequestStatus.Pending, cancellationToken))
            return Result.Failure("A deletion request is already pending for this school.");

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
            return Result.Failure("School not found.");

        if (!HasContact(school))
            return Result.Failure(NoContactMessage);

        await SendCodeAsync(school, isCancellation: false, cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// The pending check is repeated because another confirmation may have created a request after
    /// the code was sent. The code is consumed before the school is loaded, so a valid code is used
    /// up even if the school is then missing.
    /// </summary>
    public async Task<Result<SchoolDeletionRequestDto>> ConfirmRequestAsync(Guid schoolId, Guid userId, string code, CancellationToken cancellationToken = default)
    {
        if (await _db.SchoolDeletionRequests.AnyAsync(d => d.SchoolId == schoolId && d.Status == DeletionRequestStatus.Pending, cancellationToken))
            return Result<SchoolDeletionRequestDto>.Failure("A deletion request is already pending for this school.");

        if (!await ConsumeCodeAsync(schoolId, isCancellation: false, code, cancellationToken))
            return Result<SchoolDeletionRequestDto>.Failure("Invalid or expired code.");

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
            return Result<SchoolDeletionRequestDto>.Failure("School not found.");

        // The 30-day window starts at confirmation time in UTC, not at the time the code was sent.
        var deletion = new SchoolDeletionRequest
        {
            SchoolId = schoolId,
            Origin = DeletionRequestOrigin.School,
            RequestedByUserId = userId,
            ScheduledDeletionAt = DateTimeOffset.UtcNow.AddDays(30),
        };
        _db.SchoolDeletionRequests.Add(deletion);

        // Disabling the school means the login page's school-status check rejects the scheduled admin,
        // so the 30-day window is genuinely a cooling-off period rather than just a number on a screen.
        school.IsActive = false;
        // The request row and the deactivation are written in one save, and the epoch bump runs
        // only after both are stored.
        await _db.SaveChangesAsync(cancellationToken);
        await _epochs.BumpSchoolAsync(schoolId);

        // The actor is read without tracking, and the log entry falls back to "system" when the
        // user id matches no school user.
        var actor = await _db.SchoolUsers.AsNoTracking().FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        await _activity.LogAsync(schoolId, actor?.Email ?? "system", "school_deletion.requested", $"requested school account deletion, scheduled for {deletion.ScheduledDeletionAt:MMMM d, yyyy}", cancellationToken: cancellationToken);

        // The subject and body are passed as a lambda, so they are built only when
        // NotifySchoolAsync finds an email address.
        var cancelUrl = await BuildCancelUrlAsync(school, cancellationToken);
        await NotifySchoolAsync(
            school,
            () => ($"Deletion scheduled for {school.Name}", SchoolEmails.SchoolDeletionConfirmedHtml(school.Name, deletion.ScheduledDeletionAt, cancelUrl)),
            cancellationToken);

        return Result<SchoolDeletionRequestDto>.Success(Map(deletion));
    }

    /// <summary>
    /// Returns the newest request in any status, so a cancelled or purged request is still
    /// reported; null means the school never had one.
    /// </summary>
    public async Task<SchoolDeletionRequestDto?> GetCurrentAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        var current = await _db.SchoolDeletionRequests
            .Where(d => d.SchoolId == schoolId)
            .OrderByDescending(d => d.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);
        return current is null ? null : Map(current);
    }

    /// <summary>
    /// A request counts as cancellable only while it is pending and ApprovedForPurgeAt is unset;
    /// once purge is approved, cancelling is refused here before any code is sent.
    /// </summary>
    public async Task<Result> StartCancelAsync(string schoolSlug, CancellationToken cancellationToken = default)
    {
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Slug == schoolSlug, cancellationToken);
        if (school is null)
            return Result.Failure("School not found.");

        var cancellable = await _db.SchoolDeletionRequests.AnyAsync(d => d.SchoolId == school.Id && d.Status == DeletionRequestStatus.Pending && d.ApprovedForPurgeAt == null, cancellationToken);
        if (!cancellable)
            return Result.Failure("There's no cancellable deletion request for this school.");

        if (!HasContact(school))
            return Result.Failure(NoContactMessage);

        await SendCodeAsync(school, isCancellation: true, cancellationToken);
        return Result.Success();
    }

    public async Task<Result> ConfirmCancelAsync(string schoolSlug, string code, CancellationToken cancellationToken = default)
    {
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Slug == schoolSlug, cancellationToken);
        if (school is null)
            return Result.Failure("School not found.");

        if (!await ConsumeCodeAsync(school.Id, isCancellation: true, code, cancellationToken))
            return Result.Failure("Invalid or expired code.");

        // Re-queries the newest cancellable request after the code is consumed, so a request
        // approved for purge in the meantime makes this fail with the code already spent.
        var deletion = await _db.SchoolDeletionRequests
            .Where(d => d.SchoolId == school.Id && d.Status == DeletionRequestStatus.Pending && d.ApprovedForPurgeAt == null)
            .OrderByDescending(d => d.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);
        if (deletion is null)
            return Result.Failure("There's no cancellable deletion request for this school.");

        deletion.Status = DeletionRequestStatus.Cancelled;
        deletion.CancelledAt = DateTimeOffset.UtcNow;
        // Reactivating here undoes the deactivation done at confirmation, in the same save as the
        // status change.
        school.IsActive = true;
        await _db.SaveChangesAsync(cancellationToken);

        // The actor is logged as "system" because this flow is reached by slug and code, with no
        // signed-in user id.
        await _activity.LogAsync(school.Id, "system", "school_deletion.cancelled", "cancelled the pending school account deletion", cancellationToken: cancellationToken);

        await NotifySchoolAsync(
            school,
            () => ($"Deletion cancelled for {school.Name}", SchoolEmails.SchoolDeletionCancelledHtml(school.Name)),
            cancellationToken);

        return Result.Success();
    }

    // The notification email and notification phone are distinct from the legacy school email/phone
    // fields, so either pair may hold the only address a school has on file.
    private static (string? Email, string? Phone) SchoolContact(School school) =>
        (string.IsNullOrWhiteSpace(school.NotificationEmail) ? school.Email : school.NotificationEmail,
         string.IsNullOrWhiteSpace(school.NotificationPhone) ? school.Phone : school.NotificationPhone);

    /// <summary>
    /// True when either channel is non-blank after the notification-over-legacy fallback, e.g. a
    /// blank NotificationEmail with a set legacy Email counts as having an email.
    /// </summary>
    private static bool HasContact(School school)
    {
        var (email, phone) = SchoolContact(school);
        return !string.IsNullOrWhiteSpace(email) || !string.IsNullOrWhiteSpace(phone);
    }

    /// <summary>
    /// The hash is saved before anything is sent, so the code stays valid even if a send fails.
    /// Each call adds a new row without removing older ones, so earlier unexpired codes of the same
    /// kind still match. When both channels exist, the code goes to both.
    /// </summary>
    private async Task SendCodeAsync(School school, bool isCancellation, CancellationToken cancellationToken)
    {
        var code = SecureCodeGenerator.GenerateNumericCode(6);

        _db.SchoolDeletionCodeRequests.Add(new SchoolDeletionCodeRequest
        {
            SchoolId = school.Id,
            IsCancellation = isCancellation,
            CodeHash = SecureCodeGenerator.Hash(code),
            ExpiresAt = DateTimeOffset.UtcNow.Add(CodeLifetime),
        });
        await _db.SaveChangesAsync(cancellationToken);

        var (email, phone) = SchoolContact(school);
        var html = SchoolEmails.SchoolDeletionCodeHtml(school.Name, code, isCancellation);
        var subject = isCancellation ? $"Confirm cancelling deletion for {school.Name}" : $"Confirm account deletion for {school.Name}";

        if (!string.IsNullOrWhiteSpace(email))
            await _email.SendAsync(email, school.Name, subject, html, cancellationToken);

        if (!string.IsNullOrWhiteSpace(phone))
        {
            var sms = isCancellation
                ? $"Renvovex: your code to cancel {school.Name}'s deletion request is {code}. Expires in 10 minutes. If you did not request this, please ignore. For more info, visit https://school-portal.example/contact"
                : $"Renvovex: your code to confirm {school.Name}'s deletion request is {code}. Expires in 10 minutes. If you did not request this, please ignore. For more info, visit https://school-portal.example/contact";
            await _sms.SendAsync(school.Id, new List<string> { phone }, sms, "School Deletion Confirmation", cancellationToken);
        }
    }

    private async Task<bool> ConsumeCodeAsync(Guid schoolId, bool isCancellation, string code, CancellationToken cancellationToken)
    {
        // The input is trimmed before hashing, so a code pasted with spaces around it still
        // matches; if several unexpired rows share the hash, the newest is taken.
        var hash = SecureCodeGenerator.Hash(code.Trim());

        var request = await _db.SchoolDeletionCodeRequests
            .Where(c => c.SchoolId == schoolId && c.IsCancellation == isCancellation && c.CodeHash == hash && c.ExpiresAt > DateTimeOffset.UtcNow)
            .OrderByDescending(c => c.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);
        if (request is null)
            return false;

        // Consumed on first use - one code per confirmation attempt - whether it confirmed a new
        // deletion or cancelled a pending one.
        _db.SchoolDeletionCodeRequests.Remove(request);
        // Removal is saved at once, before the caller makes its own changes, so a later failure in
        // the caller does not restore the code.
        await _db.SaveChangesAsync(cancellationToken);
        return true;
    }

    /// <summary>
    /// Confirmation and cancellation notices go by email only; a school with just a phone gets no
    /// notice, and the method returns without error.
    /// </summary>
    private async Task NotifySchoolAsync(School school, Func<(string Subject, string HtmlBody)> compose, CancellationToken cancellationToken)
    {
        var (email, _) = SchoolContact(school);
        if (string.IsNullOrWhiteSpace(email))
            return;

        var (subject, htmlBody) = compose();
        await _email.SendAsync(email, school.Name, subject, htmlBody, cancellationToken);
    }

    /// <summary>
    /// SchoolId and RequestedByUserId are not copied into the DTO.
    /// </summary>
    private static SchoolDeletionRequestDto Map(SchoolDeletionRequest d) => new()
    {
        Id = d.Id,
        Origin = d.Origin,
        ScheduledDeletionAt = d.ScheduledDeletionAt,
        Status = d.Status,
        CancelledAt = d.CancelledAt,
        ApprovedForPurgeAt = d.ApprovedForPurgeAt,
        PurgedAt = d.PurgedAt,
        CreatedAt = d.CreatedAt,
    };
}
