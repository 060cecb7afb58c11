using System.Net;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Application.Plans;
using RalleTo.Application.Schools;
using RalleTo.Application.Slugs;
using EvvoRix.Email;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.SchoolSignup;

/// <summary>
/// Public, self-serve school registration:
/// 1) <see cref="StartAsync"/> stages the school's basic info + admin email/phone and sends one
///    verification code to both the admin's email and phone;
/// 2) <see cref="VerifyAsync"/> checks the code and opens a short window for picking a plan;
/// 3) <see cref="CompleteAsync"/> re-checks school-name uniqueness, applies the plan and its trial
///    period, creates the school + admin via the shared onboarding step, and removes the request.
/// </summary>
public class SchoolSignupService : ISchoolSignupService
{
    private const string EnterprisePlanCode = "Enterprise";
    private const string EnterpriseInquiryRecipient = "hello@schoolplatform.example";

    private readonly IApplicationDbContext _db;
    private readonly IPlanService _plans;
    private readonly ISchoolOnboardingService _onboarding;
    private readonly IEmailSender _email;
    private readonly IPlatformSmsService _sms;
    private readonly IAppInformationService _appInfo;
    private readonly ISlugService _slugs;

    // Short-lived verification window - the admin must enter the code within it.
    private static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(5);
    // Once verification passes, the admin still needs a little time to pick a plan - but not forever.
    private static readonly TimeSpan VerifiedCompletionWindow = TimeSpan.FromMinutes(30);

    public SchoolSignupService(IApplicationDbContext db, IPlanService plans, ISchoolOnboardingService onboarding, IEmailSender email, IPlatformSmsService sms, IAppInformationService appInfo, ISlugService slugs)
    {
        _slugs = slugs;
        _db = db;
        _plans = plans;
        _onboarding = onboarding;
        _email = email;
        _sms = sms;
        _appInfo = appInfo;
    }

    public async Task<IReadOnlyList<PublicPlanDto>> GetSelectablePlansAsync(CancellationToken cancellationToken = default)
    {
        var all = await _plans.GetAllAsync(cancellationToken);
        return all.Where(p => p.IsActive)
            .Select(p => new PublicPlanDto(p.Id, p.Code, p.Name, p.AmountMajor, p.AvailableFeatures, p.NotAvailableFeatures))
            .ToList();
    }

    // Case-insensitive, so a school whose name differs only in letter-casing from an existing one
    // is treated as a duplicate.
    public async Task<Result<SchoolSignupStartResultDto>> StartAsync(StartSchoolSignupRequest request, CancellationToken cancellationToken = default)
    {
        var name = request.SchoolName.Trim();
        var adminEmail = request.AdminEmail.Trim();
        // Compares the trimmed name with lowercase on both sides, so "Oak School" blocks "oak
        // school".
        if (await _db.Schools.AnyAsync(s => s.Name.ToLower() == name.ToLower(), cancellationToken))
        {
            return Result<SchoolSignupStartResultDto>.Failure("A school with this name already exists.");
        }

        // The generated slug is only staged on the onboarding request until CompleteAsync creates the school.
        var slug = await GenerateUniqueSlugAsync(name, cancellationToken);

        // Restarting clears any earlier onboarding requests for the same admin email.
        await _db.SchoolOnboardingRequests.Where(r => r.AdminEmail == adminEmail).ExecuteDeleteAsync(cancellationToken);

        // Only the hash is stored; the plain code exists only in the messages sent below.
        var code = SecureCodeGenerator.GenerateNumericCode(6);
        var expiresAt = DateTimeOffset.UtcNow.Add(CodeLifetime);
        var onboarding = new SchoolOnboardingRequest
        {
            Name = name,
            Slug = slug,
            Email = request.Email.Trim(),
            Phone = request.Phone.Trim(),
            // Address/Motto aren't collected on this form.
            Address = string.Empty,
            Motto = null,
            AdminEmail = adminEmail,
            AdminPhone = request.AdminPhone.Trim(),
            CodeHash = SecureCodeGenerator.Hash(code),
            ExpiresAt = expiresAt,
            PlanId = null,
            SubscriptionStatus = SubscriptionStatus.Trial.ToString()
        };
        _db.SchoolOnboardingRequests.Add(onboarding);
        // Saved before sending so the request exists even if a send fails afterwards.
        await _db.SaveChangesAsync(cancellationToken);

        // One code, generated once above, sent to both channels.
        var html = SchoolEmails.OnboardingVerificationHtml(name, code);
        await _email.SendAsync(onboarding.AdminEmail, null, $"Verify your email for {name}", html, cancellationToken);
        await _sms.SendAsync(null, new List<string> { onboarding.AdminPhone }, $"Your Renvovex verification code is {code}. It expires in 5 minutes.", "School Signup Verification", cancellationToken);

        return Result<SchoolSignupStartResultDto>.Success(new SchoolSignupStartResultDto { OnboardingRequestId = onboarding.Id, ExpiresAt = expiresAt });
    }

    /// <summary>
    /// Pure verification - proves the admin received the code, but doesn't create anything yet
    /// (the form then shows the plan-picker).
    /// </summary>
    public async Task<Result> VerifyAsync(VerifySchoolCodeRequest request, CancellationToken cancellationToken = default)
    {
        var onboarding = await _db.SchoolOnboardingRequests.FirstOrDefaultAsync(r => r.Id == request.OnboardingRequestId, cancellationToken);
        // Unknown id, expired request and wrong code all give the same message, so a caller cannot
        // tell which check failed.
        if (onboarding is null || onboarding.ExpiresAt < DateTimeOffset.UtcNow || onboarding.CodeHash != SecureCodeGenerator.Hash(request.Code))
        {
            return Result.Failure("Invalid or expired code.");
        }

        onboarding.VerifiedAt = DateTimeOffset.UtcNow;
        // The admin gets VerifiedCompletionWindow after verifying to pick a plan.
        onboarding.ExpiresAt = DateTimeOffset.UtcNow.Add(VerifiedCompletionWindow);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// The finale, once the admin has verified and chosen a plan: the school-name uniqueness check,
    /// plan + trial-window stamping, then creating the school via the shared onboarding step and
    /// deleting the onboarding row. Rejected outright for the "Enterprise" plan (that's the inquiry
    /// form's job).
    /// </summary>
    public async Task<Result> CompleteAsync(CompleteSchoolSignupRequest request, CancellationToken cancellationToken = default)
    {
        var onboarding = await _db.SchoolOnboardingRequests.FirstOrDefaultAsync(r => r.Id == request.OnboardingRequestId, cancellationToken);
        // Verified, AND still inside the post-verification window.
        if (onboarding is null || onboarding.VerifiedAt is null || onboarding.ExpiresAt < DateTimeOffset.UtcNow)
        {
            return Result.Failure("Please verify your email and phone again to continue.");
        }

        var plan = await _plans.GetByIdAsync(request.PlanId, cancellationToken);
        if (plan is null || !plan.IsActive)
        {
            return Result.Failure("Invalid or inactive plan selected.");
        }

        // Enterprise isn't self-serve - block the direct call too, not just the dropdown.
        if (string.Equals(plan.Code, EnterprisePlanCode, StringComparison.OrdinalIgnoreCase))
        {
            return Result.Failure("Enterprise isn't self-serve - submit the Enterprise inquiry form instead.");
        }

        // Rechecked here because another school may have taken the name or slug between start and
        // completion; null means no conflict.
        var uniquenessError = await _onboarding.CheckSchoolUniquenessAsync(onboarding.Name, onboarding.Slug, null, cancellationToken);
        if (uniquenessError is not null)
        {
            // A conflicting request cannot succeed later, so it is deleted and the admin must
            // start over.
            _db.SchoolOnboardingRequests.Remove(onboarding);
            await _db.SaveChangesAsync(cancellationToken);
            return Result.Failure(uniquenessError);
        }

        // Falls back to 30 days when the setting is absent; e.g. 14 makes the subscription end 14
        // days from now.
        var trialDays = await _appInfo.GetIntAsync("TrialDays", cancellationToken) ?? 30;

        onboarding.PlanId = plan.Id;
        onboarding.SubscriptionEndsAt = DateTimeOffset.UtcNow.AddDays(trialDays);

        var school = await _onboarding.CreateSchoolAndAdminAsync(onboarding, cancellationToken);
        // Set after creation and saved together with the request removal by the SaveChangesAsync
        // below.
        school.SelfRegistered = true;

        // Removing the request means a second CompleteAsync with the same id fails the lookup
        // above.
        _db.SchoolOnboardingRequests.Remove(onboarding);
        await _db.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }

    // ---------- Enterprise inquiry ----------

    public async Task<Result> SubmitEnterpriseInquiryAsync(EnterpriseInquiryRequest request, CancellationToken cancellationToken = default)
    {
        var html = $"""
            <p>New Enterprise inquiry from the self-registration form.</p>
            <ul>
              <li><strong>School name:</strong> {WebUtility.HtmlEncode(request.SchoolName)}</li>
              <li><strong>Admin email:</strong> {WebUtility.HtmlEncode(request.AdminEmail)}</li>
              <li><strong>Admin phone:</strong> {WebUtility.HtmlEncode(request.AdminPhone)}</li>
              <li><strong>Notes:</strong> {WebUtility.HtmlEncode(request.Notes ?? "-")}</li>
            </ul>
            """;
        // Only the body fields are HTML-encoded; the subject uses the raw school name.
        await _email.SendAsync(EnterpriseInquiryRecipient, null, $"Enterprise inquiry: {request.SchoolName}", html, cancellationToken);

        return Result.Success();
    }

    // ---------- Slug generation ----------

    /// <summary>Lowercase, hyphen-separated, capped at 50 characters; falls back to "school".</summary>
    private static string GenerateSlugCandidate(string name)
    {
        // Every run of non-alphanumeric characters becomes one hyphen; e.g. "St. Mary's High"
        // gives "st-mary-s-high".
        var slug = Regex.Replace(name.Trim().ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');
        if (slug.Length > 50)
        {
            // Trimming again removes a hyphen left at the cut point.
            slug = slug.Substring(0, 50).Trim('-');
        }
        // A name with no a-z or 0-9 characters yields an empty slug, hence the fallback.
        return string.IsNullOrEmpty(slug) ? "school" : slug;
    }

    /// <summary>
    /// Appends "-2", "-3", ... until the slug is free both among schools and among unexpired
    /// onboarding requests.
    /// </summary>
    private async Task<string> GenerateUniqueSlugAsync(string name, CancellationToken cancellationToken)
    {
        var baseSlug = GenerateSlugCandidate(name);
        var slug = baseSlug;
        // Starts at 1 and increments before use, so the first suffix tried is "-2".
        var suffix = 1;
        while (!await _slugs.IsAvailableAsync(slug, cancellationToken)
            || await _db.SchoolOnboardingRequests.AnyAsync(r => r.Slug == slug && r.ExpiresAt > DateTimeOffset.UtcNow, cancellationToken))
        {
            suffix++;
            slug = $"{baseSlug}-{suffix}";
        }
        return slug;
    }
}
