/*
 * Runs a three-step sign-up: StartAsync stores an application row holding hashed codes and sends
 * them, VerifyAsync checks those codes, and CompleteAsync turns a verified row into a pending
 * organisation and tries to approve it as a trial. The application row is the state the steps
 * share. Its ExpiresAt first bounds the codes' life and, after verification, the time left to
 * complete. Until then it also holds its slug against other applicants. Slug and contact checks
 * run both at start and at completion, because the row can wait between steps. ResendAsync
 * reissues codes under a per-application cooldown, and a validator checks the start request's
 * fields.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Application.Slugs;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;
using System.Net;

namespace RalleTo.Application.Assess;

/// <summary>
/// Holds no state of its own between calls; everything it tracks lives in the application rows and
/// the throttle service.
/// </summary>
public class AssessApplicationService : IAssessApplicationService
{
    /// <summary>
    /// On the fifth wrong verification the application is deleted rather than counted further.
    /// </summary>
    private const int MaxFailedAttempts = 5;
    /// <summary>
    /// A code issued at time t stops working after t plus 10 minutes, both at start and after a
    /// resend.
    /// </summary>
    private static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(10);

    // A verified application gets this long to be completed; otherwise it has to be verified again.
    private static readonly TimeSpan VerifiedCompletionWindow = TimeSpan.FromMinutes(30);
    /// <summary>
    /// Shared by StartAsync and ResendAsync through the same throttle key, so a resend straight
    /// after starting is also held back.
    /// </summary>
    private static readonly TimeSpan ResendCooldown = TimeSpan.FromSeconds(90);
    /// <summary>
    /// Receives the review notice when automatic trial approval does not succeed.
    /// </summary>
    private const string ReviewInbox = "review@assess-team.example";

    private readonly IApplicationDbContext _db;
    private readonly ISlugService _slugs;
    private readonly IEmailSender _email;
    private readonly IPlatformSmsService _sms;
    private readonly IOtpResendThrottleService _throttle;
    private readonly IAssessOrganizationService _organisations;

    public AssessApplicationService(IApplicationDbContext db, ISlugService slugs, IEmailSender email,
        IPlatformSmsService sms, IOtpResendThrottleService throttle, IAssessOrganizationService organisations)
    {
        _db = db;
        _slugs = slugs;
        _email = email;
        _sms = sms;
        _throttle = throttle;
        _organisations = organisations;
    }

    // Step 1. The visitor gives their details and is sent a verification code.
    public async Task<Result<AssessApplicationStartedDto>> StartAsync(StartAssessApplicationRequest request, CancellationToken cancellationToken = default)
    {
        // Slug and email are lowercased so lookups, slug checks and the replace-by-email step
        // compare one canonical form.
        var name = request.OrganisationName.Trim();
        var slug = request.Slug.Trim().ToLowerInvariant();
        var email = request.Email.Trim().ToLowerInvariant();
        var country = AssessPhone.NormaliseCountry(request.Country);
        // A phone error fails the start at once; a null normalised phone becomes an empty string,
        // which later means no phone code and no stored contact phone.
        var (normalisedPhone, phoneError) = AssessPhone.Normalise(country, request.Phone);
        if (phoneError != null)
            return Result<AssessApplicationStartedDto>.Failure(phoneError);
        var phone = normalisedPhone ?? string.Empty;
        var existing = await _db.AssessApplications.Where(a => a.Email == email).ToListAsync(cancellationToken);
        // The visitor's own earlier application with this slug is ignored, so restarting with the
        // same email and slug is not blocked by their own hold.
        var problem = await CheckSlugAsync(slug, existing.FirstOrDefault(a => a.Slug == slug)?.Id, cancellationToken)
            ?? await CheckContactAsync(email, phone, country, cancellationToken);
        if (problem != null)
            return Result<AssessApplicationStartedDto>.Failure(problem);

        // Starting again with the same email replaces anything they had before.
        // The removal is saved in the same SaveChanges as the new row, so the old application and
        // its slug hold go away only once the new one exists.
        _db.AssessApplications.RemoveRange(existing);

        // Only the hash is stored; the plain code exists just long enough to be sent.
        var code = SecureCodeGenerator.GenerateNumericCode(6);
        // A separate phone code is issued only for a Ghana country with a non-empty phone, so
        // other countries verify by email alone.
        var phoneCode = AssessPhone.IsGhana(country) && phone.Length > 0 ? SecureCodeGenerator.GenerateNumericCode(6) : null;
        var application = new AssessApplication
        {
            OrganisationName = name,
            Slug = slug,
            ContactName = request.ContactName.Trim(),
            Email = email,
            Phone = phone,
            Country = country,
            Usage = Clean(request.Usage),
            Details = Clean(request.Details),
            CodeHash = SecureCodeGenerator.Hash(code),
            PhoneCodeHash = phoneCode == null ? null : SecureCodeGenerator.Hash(phoneCode),
            ExpiresAt = DateTimeOffset.UtcNow.Add(CodeLifetime)
        };
        _db.AssessApplications.Add(application);
        await _db.SaveChangesAsync(cancellationToken);
        // The returned wait is ignored here; the call just registers this application's resend key
        // so the cooldown starts with the first send.
        await _throttle.CheckAndMarkAsync(ResendKey(application.Id), ResendCooldown, cancellationToken);
        await SendCodeAsync(application, code, phoneCode, cancellationToken);
        // Saved after the codes are sent, so a failure in sending leaves the application stored
        // but unaudited.
        await AssessAudit.RecordAndSaveAsync(_db, "application.started", $"{name} started an application ({country}).",
            null, email, request.ContactName.Trim(), "Info", country,
            null, new { Slug = slug, PhoneCodeSent = phoneCode != null }, cancellationToken: cancellationToken);

        return Result<AssessApplicationStartedDto>.Success(ToStarted(application));
    }

    // Step 2. The visitor proves they own the email (and phone) before finishing.
    public async Task<Result> VerifyAsync(Guid applicationId, string code, string? phoneCode = null, CancellationToken cancellationToken = default)
    {
        var application = await _db.AssessApplications.FirstOrDefaultAsync(a => a.Id == applicationId, cancellationToken);
        // Expiry is checked before the verified flag, so a verified application whose 30-minute
        // window has lapsed is refused too.
        if (application == null || application.ExpiresAt < DateTimeOffset.UtcNow)
            return Result.Failure("Invalid or expired code.");
        // Verifying twice succeeds without re-checking codes, and it does not extend the
        // completion window.
        if (application.VerifiedAt.HasValue)
            return Result.Success();

        var emailMatches = application.CodeHash == SecureCodeGenerator.Hash(code.Trim());
        // With no phone code issued the phone side counts as matching; otherwise a blank phone
        // code is a mismatch.
        var phoneMatches = application.PhoneCodeHash == null
            || (!string.IsNullOrWhiteSpace(phoneCode) && application.PhoneCodeHash == SecureCodeGenerator.Hash(phoneCode.Trim()));

        // Either code being wrong costs one attempt; the visitor is not told which one failed.
        if (!emailMatches || !phoneMatches)
        {
            application.FailedAttempts += 1;
            // Example: attempts 1 to 4 are saved and answered as invalid, and the fifth reaches 5
            // and removes the row, so the visitor must start again with new codes.
            if (application.FailedAttempts >= MaxFailedAttempts)
            {
                _db.AssessApplications.Remove(application);
                await _db.SaveChangesAsync(cancellationToken);
                return Result.Failure("Too many wrong codes. Please start your application again.");
            }
            await _db.SaveChangesAsync(cancellationToken);
            return Result.Failure("Invalid or expired code.");
        }

        application.VerifiedAt = DateTimeOffset.UtcNow;
        // They have until this point to finish; otherwise they verify again.
        application.ExpiresAt = DateTimeOffset.UtcNow.Add(VerifiedCompletionWindow);
        AssessAudit.Record(_db, "application.verified",
            application.PhoneCodeHash == null ? "Email verified." : "Email and phone verified.",
            null, application.Email, application.ContactName, "Success", application.Country);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    // Sends a fresh code, or reports how long they have to wait after sending one too recently.
    public async Task<AssessResendOutcome> ResendAsync(Guid applicationId, CancellationToken cancellationToken = default)
    {
        var application = await _db.AssessApplications.FirstOrDefaultAsync(a => a.Id == applicationId, cancellationToken);
        // Only unverified applications can resend; expiry is not checked, so an expired unverified
        // application gets new codes and a fresh 10-minute expiry.
        if (application == null || application.VerifiedAt.HasValue)
            return new AssessResendOutcome { Result = Result<AssessApplicationStartedDto>.Failure("This application can no longer be resent. Please start again.") };

        var retry = await _throttle.CheckAndMarkAsync(ResendKey(application.Id), ResendCooldown, cancellationToken);
        // A value means the cooldown is still running; it is passed back as seconds both in the
        // outcome and in the message.
        if (retry.HasValue)
            return new AssessResendOutcome
            {
                RetryAfterSeconds = retry,
                Result = Result<AssessApplicationStartedDto>.Failure($"Please wait {retry}s before requesting another code.")
            };

        var code = SecureCodeGenerator.GenerateNumericCode(6);
        // A phone code is reissued only if one was issued at start, keeping the same verification
        // route.
        var phoneCode = application.PhoneCodeHash == null ? null : SecureCodeGenerator.GenerateNumericCode(6);
        // A fresh code gets a fresh start; old attempts don't carry over.
        application.CodeHash = SecureCodeGenerator.Hash(code);
        application.PhoneCodeHash = phoneCode == null ? null : SecureCodeGenerator.Hash(phoneCode);
        application.ExpiresAt = DateTimeOffset.UtcNow.Add(CodeLifetime);
        application.FailedAttempts = 0;
        // Saved before sending so the stored hashes always match the codes that go out.
        await _db.SaveChangesAsync(cancellationToken);
        await SendCodeAsync(application, code, phoneCode, cancellationToken);

        return new AssessResendOutcome { Result = Result<AssessApplicationStartedDto>.Success(ToStarted(application)) };
    }

    // Step 3. The verified details, plus a chosen plan, become a pending organisation.
    public async Task<Result> CompleteAsync(Guid applicationId, string? planCode = null, CancellationToken cancellationToken = default)
    {
        var application = await _db.AssessApplications.FirstOrDefaultAsync(a => a.Id == applicationId, cancellationToken);
        // Completion needs a verified row whose 30-minute window has not passed.
        if (application == null || application.VerifiedAt == null || application.ExpiresAt < DateTimeOffset.UtcNow)
            return Result.Failure("Please verify your email and phone again to continue.");

        string? preferredPlanCode = null;
        // An unknown, inactive, hidden or trial plan code is silently dropped, leaving no
        // preferred plan rather than failing the completion.
        if (!string.IsNullOrWhiteSpace(planCode))
        {
            var code = planCode.Trim().ToLowerInvariant();
            // Only a plan they can actually take; trials and hidden plans are refused.
            var plan = await _db.AssessPlans.AsNoTracking().FirstOrDefaultAsync(p =>
                p.Code == code && p.IsActive && p.IsPublic && p.Kind != AssessPlanKind.Trial, cancellationToken);
            preferredPlanCode = plan?.Code;
        }

        // The application was checked when it started, but someone may have taken the
        // address or the email since. Take it away rather than leaving a queue item
        // nobody could work out.
        var problem = await CheckSlugAsync(application.Slug, application.Id, cancellationToken)
            ?? await CheckContactAsync(application.Email, application.Phone, application.Country, cancellationToken);
        if (problem != null)
        {
            _db.AssessApplications.Remove(application);
            await _db.SaveChangesAsync(cancellationToken);
            return Result.Failure(problem);
        }

        var organisation = new AssessOrganization
        {
            Name = application.OrganisationName,
            Slug = application.Slug,
            Status = AssessOrganizationStatus.Pending,
            BillingSource = AssessBillingSource.AssessSubscription,
            PreferredPlanCode = preferredPlanCode,
            ContactName = application.ContactName,
            ContactEmail = application.Email,
            ContactPhone = application.Phone.Length == 0 ? null : application.Phone,
            Country = application.Country,
            ContactPhoneVerifiedAt = application.PhoneCodeHash == null ? null : application.VerifiedAt,
            Usage = application.Usage,
            Details = application.Details
        };
        // The slug reservation, new organisation, removal of the application and audit entry are
        // all saved by the one SaveChanges below.
        _slugs.Reserve(organisation.Slug, TenantSlugKind.AssessOrganization, organisation.Id);
        _db.AssessOrganizations.Add(organisation);
        _db.AssessApplications.Remove(application);
        AssessAudit.Record(_db, "application.completed", $"{organisation.Name} finished its application.",
            organisation.Id, application.Email, application.ContactName, "Success", application.Country, null, new { organisation.Slug });
        try
        {
            await _db.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateException)
        {
            return Result.Failure("That web address was just taken. Please start again and choose another.");
        }

        // Try to approve a trial automatically; if that fails, reviewers are told.
        var approved = await _organisations.ApproveAsync(organisation.Id,
            new ReviewAssessOrganizationRequest { Mode = "Trial" }, "Automatic", cancellationToken);
        if (!approved.Succeeded)
            await NotifyReviewersAsync(organisation, cancellationToken);
        return Result.Success();
    }

    /// <summary>Whether an organization slug is free, with a reason when it is not.</summary>
    public Task<string?> CheckSlugAsync(string slug, CancellationToken cancellationToken = default)
        => CheckSlugAsync(slug.Trim().ToLowerInvariant(), null, cancellationToken);

    /// <summary>
    /// Slugs still held by someone who hasn't finished are not free. Past the code's own expiry
    /// they are, even if the row is still there.
    /// </summary>
    private async Task<string?> CheckSlugAsync(string slug, Guid? ignoreApplicationId, CancellationToken cancellationToken)
    {
        // The slug service is asked first; its reason, if any, is returned unchanged.
        var taken = await _slugs.CheckAvailableAsync(slug, 3, cancellationToken);
        if (taken != null) return taken;
        var now = DateTimeOffset.UtcNow;
        // An application past its ExpiresAt no longer holds the slug, even before its row is
        // removed.
        var heldBy = await _db.AssessApplications.AnyAsync(
            a => a.Slug == slug && a.ExpiresAt > now && a.Id != ignoreApplicationId, cancellationToken);
        return heldBy ? "That web address is being used in another application. Please choose a different one." : null;
    }

    /// <summary>Whether an email or phone already has a pending application, with a reason when it does.</summary>
    public async Task<string?> CheckContactAsync(string email, string? phone, string? country = null,
        CancellationToken cancellationToken = default)
    {
        // Only pending organisations are checked here, not unfinished applications, so two
        // applications may share an email or phone until one completes.
        email = email.Trim().ToLowerInvariant();
        var (normalised, error) = AssessPhone.Normalise(country, phone);
        // A phone error is reported only when some phone text was actually given; a blank phone
        // simply skips the phone check.
        if (error != null && phone!.Trim().Length > 0) return error;
        phone = normalised ?? string.Empty;
        var emailTaken = await _db.AssessOrganizations.AnyAsync(
            o => o.ContactEmail == email && o.Status == AssessOrganizationStatus.Pending, cancellationToken);
        if (emailTaken) return "This email already has a pending Renvovex Assess application.";
        // Email is checked first, so when both are taken only the email reason is returned.
        var phoneTaken = phone.Length > 0 && await _db.AssessOrganizations.AnyAsync(
            o => o.ContactPhone == phone && o.Status == AssessOrganizationStatus.Pending, cancellationToken);
        return phoneTaken ? "This phone number already has a pending Renvovex Assess application." : null;
    }

    private async Task SendCodeAsync(AssessApplication application, string code, string? phoneCode, CancellationToken cancellationToken)
    {
        var subject = $"Verify your email for {application.OrganisationName}";
        var html = AssessEmails.ApplicationVerificationHtml(application.OrganisationName, code);
        // Email is always sent; the SMS follows only when a phone code exists.
        await _email.SendAsync(application.Email, application.ContactName, subject, html, cancellationToken);
        if (phoneCode == null) return;

        await _sms.SendAsync(null, [application.Phone], $"Your Renvovex Assess phone verification code is {phoneCode}. It expires in 10 minutes.", "Assess Application Verification", cancellationToken);
    }

    private async Task NotifyReviewersAsync(AssessOrganization organisation, CancellationToken cancellationToken)
    {
        // Every inserted value goes through E, so user text cannot add markup and missing values
        // show as a dash.
        var body = $"""
            <p>A new Renvovex Assess application is waiting for review in Console.</p>
            <ul>
              <li><strong>Organisation:</strong> {E(organisation.Name)} ({E(organisation.Slug)})</li>
              <li><strong>Contact:</strong> {E(organisation.ContactName)}, {E(organisation.ContactEmail)}, {E(organisation.ContactPhone)} ({E(organisation.Country)})</li>
              <li><strong>Use:</strong> {E(organisation.Usage)}</li>
              <li><strong>Details:</strong> {E(organisation.Details)}</li>
            </ul>
            """;
        await _email.SendAsync(ReviewInbox, null, $"Assess application: {organisation.Name}", body, cancellationToken);
    }

    /// <summary>
    /// One throttle key per application, so cooldowns never cross between applicants.
    /// </summary>
    private static string ResendKey(Guid applicationId)
        => $"assess-application-resend:{applicationId}";

    /// <summary>
    /// PhoneCodeSent tells the caller whether to ask for a second code, and is true exactly when a
    /// phone code hash is stored.
    /// </summary>
    private static AssessApplicationStartedDto ToStarted(AssessApplication application)
        => new() { ApplicationId = application.Id, ExpiresAt = application.ExpiresAt, PhoneCodeSent = application.PhoneCodeHash != null };

    /// <summary>
    /// Blank or whitespace-only text is stored as null instead of an empty string.
    /// </summary>
    private static string? Clean(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    // Encodes body HTML.
    internal static string E(string? value) => WebUtility.HtmlEncode(value ?? "-");
}

/// <summary>
/// Field rules for the start request; the phone rule uses the same normaliser as the service, so a
/// request that passes here also passes the phone step in StartAsync.
/// </summary>
public class StartAssessApplicationRequestValidator : AbstractValidator<StartAssessApplicationRequest>
{
    public StartAssessApplicationRequestValidator()
    {
        RuleFor(x => x.OrganisationName).NotEmpty().MaximumLength(200);
        RuleFor(x => x.Slug).NotEmpty().MaximumLength(63);
        RuleFor(x => x.ContactName).NotEmpty().MaximumLength(200);
        RuleFor(x => x.Email).NotEmpty().MaximumLength(256).EmailAddress();
        // Requires exactly two letters, which StartAsync then passes to the country normaliser.
        RuleFor(x => x.Country).NotEmpty().Matches("^[A-Za-z]{2}$").WithMessage("Choose your country.");
        RuleFor(x => x.Phone).MaximumLength(30).Custom((phone, context) =>
        {
            // Reads the country from the whole request because the phone's validity depends on it.
            var (_, error) = AssessPhone.Normalise(context.InstanceToValidate.Country, phone);
            if (error != null)
                context.AddFailure(error);
        });
        RuleFor(x => x.Usage).MaximumLength(50);
        RuleFor(x => x.Details).MaximumLength(1000);
    }
}
