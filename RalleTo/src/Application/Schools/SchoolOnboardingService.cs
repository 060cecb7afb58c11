/*
 * Onboards new school tenants: each request is checked for a free name, slug and domain and for an
 * active plan. It is then either turned straight into a school or stored as a pending request with
 * a subscription invoice. Pending requests are completed by code verification or after payment.
 * Each completion creates the School and a SchoolAdmin user, reserves the slug, seeds the SMS
 * balance from the plan, saves, notifies the platform and emails generated credentials.
 * CheckSchoolUniquenessAsync runs before each creation, and custom domains are gated by plan flags
 * or per-school overrides.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Common;
using RalleTo.Application.Invoices;
using RalleTo.Application.Notifications;
using RalleTo.Application.PlatformNotifications;
using RalleTo.Application.Slugs;
using RalleTo.Domain.Constants;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Schools;

/// <summary>
/// Holds no state of its own beyond injected services, so each call works only against the database
/// context and the data passed in.
/// </summary>
public class SchoolOnboardingService : ISchoolOnboardingService
{
    /// <summary>
    /// Lifetime of a pending onboarding request, applied to ExpiresAt in RequestAsync and checked
    /// by VerifyAsync and FinalizePaidAsync.
    /// </summary>
    private static readonly TimeSpan CodeLifetime = TimeSpan.FromHours(72);

    private readonly IApplicationDbContext _db;
    private readonly IEmailSender _email;
    private readonly IPlatformSmsService _sms;
    private readonly IPasswordHasher<SchoolUser> _passwordHasher;
    private readonly IPlatformNotifier _notifier;
    private readonly IInvoiceService _invoices;
    private readonly IConfiguration _configuration;
    private readonly IAppInformationService _appInfo;
    /// <summary>
    /// Cache of custom domains; invalidated only after a school with a domain has been saved.
    /// </summary>
    private readonly ICustomDomainRegistry _customDomains;
    /// <summary>
    /// Checks slug availability during uniqueness checks and reserves the slug for each newly
    /// created school.
    /// </summary>
    private readonly ISlugService _slugs;

    public SchoolOnboardingService(
        IApplicationDbContext db,
        IEmailSender email,
        IPlatformSmsService sms,
        IPasswordHasher<SchoolUser> passwordHasher,
        IPlatformNotifier notifier,
        IConfiguration configuration,
        IInvoiceService invoices,
        IAppInformationService appInfo,
        ICustomDomainRegistry customDomains,
        ISlugService slugs)
    {
        _db = db;
        _email = email;
        _sms = sms;
        _passwordHasher = passwordHasher;
        _notifier = notifier;
        _configuration = configuration;
        _invoices = invoices;
        _appInfo = appInfo;
        _customDomains = customDomains;
        _slugs = slugs;
    }

    /// <summary>
    /// Returns a result carrying School when the school is created immediately, or
    /// OnboardingRequestId and ExpiresAt when an invoice must be paid first.
    /// </summary>
    public async Task<Result<SchoolOnboardingResultDto>> RequestAsync(CreateSchoolRequest request, CancellationToken cancellationToken = default)
    {
        // The name keeps its casing, but name uniqueness is compared case-insensitively; the slug
        // is lowercased so stored slugs are uniform.
        var trimmedName = request.Name.Trim();
        var trimmedSlug = request.Slug.Trim().ToLowerInvariant();

        // First check passes no domain, so only name and slug are tested before the plan lookup;
        // the domain is tested once it is normalised below.
        var uniquenessError = await CheckSchoolUniquenessAsync(trimmedName, trimmedSlug, null, cancellationToken);
        if (uniquenessError != null)
        {
            return Result<SchoolOnboardingResultDto>.Failure(uniquenessError);
        }

        // Only an active plan with the given id counts; a missing or inactive plan yields null and
        // a failure.
        var plan = await _db.Plans
            .AsNoTracking()
            .Where(p => p.Id == request.PlanId && p.IsActive)
            .Select(p => new { p.Id, p.CustomDomainEnabled, p.Name, p.AmountMajor })
            .FirstOrDefaultAsync(cancellationToken);
        if (plan == null)
        {
            return Result<SchoolOnboardingResultDto>.Failure("Invalid or inactive plan selected. A platform admin must add/activate a plan first.");
        }

        // A domain is allowed when the override is exactly true or the plan enables domains. For
        // example, override null with a plan that enables domains passes, and override false still
        // passes because only a true override is tested.
        if (!string.IsNullOrWhiteSpace(request.Domain)
            && !(request.CustomDomainEnabledOverride == true || plan.CustomDomainEnabled))
        {
            return Result<SchoolOnboardingResultDto>.Failure("Custom domains are not enabled for the selected plan.");
        }

        var adminEmail = request.AdminEmail.Trim();
        var adminPhone = request.AdminPhone.Trim();

        // The pending request starts with an empty code hash and expires CodeLifetime (72 hours)
        // from now; the domain is stored trimmed and lowercased, or null when blank.
        var onboarding = new SchoolOnboardingRequest
        {
            Name = trimmedName,
            Slug = trimmedSlug,
            Email = request.Email?.Trim(),
            Phone = request.Phone?.Trim(),
            Address = request.Address.Trim(),
            Motto = request.Motto?.Trim(),
            AdminEmail = adminEmail,
            AdminPhone = adminPhone,
            CodeHash = string.Empty,
            ExpiresAt = DateTimeOffset.UtcNow.Add(CodeLifetime),
            PlanId = request.PlanId,
            SubscriptionStatus = request.SubscriptionStatus.ToString(),
            SubscriptionEndsAt = request.SubscriptionEndsAt,
            MaxActiveStudentsOverride = request.MaxActiveStudentsOverride,
            MaxStaffOverride = request.MaxStaffOverride,
            RecordRetentionYearsOverride = request.RecordRetentionYearsOverride,
            FeeManagementEnabledOverride = request.FeeManagementEnabledOverride,
            ParentPortalEnabledOverride = request.ParentPortalEnabledOverride,
            CustomDomainEnabledOverride = request.CustomDomainEnabledOverride,
            PayrollEnabledOverride = request.PayrollEnabledOverride,
            ExpenseTrackingEnabledOverride = request.ExpenseTrackingEnabledOverride,
            InventoryManagementEnabledOverride = request.InventoryManagementEnabledOverride,
            Domain = string.IsNullOrWhiteSpace(request.Domain)
                ? null
                : request.Domain.Trim().ToLowerInvariant()
        };

        // Second check includes the normalised domain, so a domain already used by a school is
        // rejected here.
        var duplicate = await CheckSchoolUniquenessAsync(onboarding.Name, onboarding.Slug, onboarding.Domain, cancellationToken);
        if (duplicate != null)
        {
            return Result<SchoolOnboardingResultDto>.Failure(duplicate);
        }

        // Only an Active subscription that does not skip the invoice goes to the invoice path.
        // Trial, any other status, or SkipInvoice set creates the school now, and the onboarding
        // request is never added to the database.
        if (!(request.SubscriptionStatus == SubscriptionStatus.Active && !request.SkipInvoice))
        {
            var school = await CreateSchoolAndAdminAsync(onboarding, cancellationToken);
            return Result<SchoolOnboardingResultDto>.Success(new SchoolOnboardingResultDto
            {
                AdminEmail = adminEmail,
                AdminPhone = adminPhone,
                School = SchoolService.Map(school)
            });
        }

        // A non-zero plan amount wins; otherwise the custom amount is used, or 0 when absent. For
        // example, a plan amount of 0 with a custom amount of 50000 gives 50000, while a missing
        // custom amount gives 0 and fails below.
        var amount = plan.AmountMajor != 0 ? plan.AmountMajor : request.CustomSubscriptionAmountMajor ?? 0;
        if (amount <= 0)
        {
            return Result<SchoolOnboardingResultDto>.Failure("A custom invoice amount is required for this plan.");
        }

        // The request is saved only after the amount check, so a failed check leaves nothing
        // stored, and the invoice service receives a request that already exists in the database.
        _db.SchoolOnboardingRequests.Add(onboarding);
        await _db.SaveChangesAsync(cancellationToken);

        // Provider comes from the app information store first, then configuration, then the
        // literal "Paystack".
        var provider = await _appInfo.GetStringAsync("PlatformPaymentProvider", cancellationToken)
            ?? _configuration["App:PlatformPaymentProvider"]
            ?? "Paystack";
        // The invoice is due three days from now, the same span as the 72-hour request lifetime
        // set above.
        var dueAt = DateTimeOffset.UtcNow.AddDays(3);

        var invoice = await _invoices.CreateOnboardingInvoiceAsync(
            onboarding,
            provider,
            amount,
            plan.Name,
            dueAt,
            cancellationToken);

        // Prefers the payment URL held on the onboarding request and falls back to the one on the
        // returned invoice.
        var paymentUrl = onboarding.InvoicePaymentUrl ?? invoice.PaymentUrl;
        var html = SchoolEmails.SubscriptionInvoiceHtml(trimmedName, amount, dueAt, paymentUrl);
        // The admin gets the invoice both by email (HTML) and by SMS containing the payment URL.
        await _email.SendAsync(adminEmail, null, $"Subscription invoice for {trimmedName}", html, cancellationToken);
        await _sms.SendAsync(null, new List<string> { adminPhone }, $"Invoice for {trimmedName}: pay at {paymentUrl}", "Onboarding Invoice", cancellationToken);

        return Result<SchoolOnboardingResultDto>.Success(new SchoolOnboardingResultDto
        {
            OnboardingRequestId = onboarding.Id,
            AdminEmail = adminEmail,
            AdminPhone = adminPhone,
            ExpiresAt = onboarding.ExpiresAt
        });
    }

    /// <summary>
    /// Builds the school and its admin from an onboarding request and saves them in one
    /// SaveChangesAsync. It runs no uniqueness or plan checks and does not remove the request, so
    /// callers do both. An unknown SubscriptionStatus string makes Enum.Parse throw.
    /// </summary>
    public async Task<School> CreateSchoolAndAdminAsync(
        SchoolOnboardingRequest onboarding,
        CancellationToken cancellationToken = default)
    {
        // Parsing ignores case, so a status stored in any casing maps to the same enum value.
        var status = Enum.Parse<SubscriptionStatus>(onboarding.SubscriptionStatus, ignoreCase: true);
        var domain = string.IsNullOrWhiteSpace(onboarding.Domain)
            ? null
            : onboarding.Domain.Trim().ToLowerInvariant();

        // PlanRef is loaded as a tracked entity. When no end date was given, a Trial ends 30 days
        // from now and every other status gets no end date.
        var school = new School
        {
            Name = onboarding.Name,
            Slug = onboarding.Slug,
            Email = onboarding.Email,
            Phone = onboarding.Phone,
            AdminEmail = onboarding.AdminEmail,
            AdminPhone = onboarding.AdminPhone,
            Address = onboarding.Address,
            Motto = onboarding.Motto,
            IsActive = true,
            PlanId = onboarding.PlanId,
            PlanRef = await _db.Plans.FirstOrDefaultAsync(p => p.Id == onboarding.PlanId, cancellationToken),
            SubscriptionStatus = status,
            SubscriptionEndsAt = onboarding.SubscriptionEndsAt
                ?? (status == SubscriptionStatus.Trial ? DateTimeOffset.UtcNow.AddDays(30) : null),
            SchoolSMSBalance = 0,
            MaxActiveStudentsOverride = onboarding.MaxActiveStudentsOverride,
            MaxStaffOverride = onboarding.MaxStaffOverride,
            RecordRetentionYearsOverride = onboarding.RecordRetentionYearsOverride,
            FeeManagementEnabledOverride = onboarding.FeeManagementEnabledOverride,
            ParentPortalEnabledOverride = onboarding.ParentPortalEnabledOverride,
            CustomDomainEnabledOverride = onboarding.CustomDomainEnabledOverride,
            PayrollEnabledOverride = onboarding.PayrollEnabledOverride,
            ExpenseTrackingEnabledOverride = onboarding.ExpenseTrackingEnabledOverride,
            InventoryManagementEnabledOverride = onboarding.InventoryManagementEnabledOverride,
            Domain = domain
        };

        // The slug reservation and the admin use school.Id before anything is saved.
        _db.Schools.Add(school);
        _slugs.Reserve(school.Slug, TenantSlugKind.School, school.Id);

        // Ten-character generated password; it is only hashed for storage and sent in plain form
        // in the credentials email.
        var password = SecureCodeGenerator.GeneratePassword(10);
        // The admin is created already accepted and active but must change the generated password
        // on first sign-in.
        var admin = new SchoolUser
        {
            SchoolId = school.Id,
            Email = onboarding.AdminEmail,
            Name = "School Admin",
            PhoneNumber = onboarding.AdminPhone,
            PasswordHash = string.Empty,
            Role = SchoolUserRole.SchoolAdmin,
            IsActive = true,
            InvitationStatus = InvitationStatus.Accepted,
            PasswordChangeRequired = true
        };
        // Hashing happens after the user object exists because the hasher takes the user as an
        // argument.
        admin.PasswordHash = _passwordHasher.HashPassword(admin, password);
        _db.SchoolUsers.Add(admin);

        // A missing plan yields the default 0 from FirstOrDefaultAsync, so a missing plan or a
        // plan credit of 0 or less both fall back to the platform default.
        var initialBalance = await _db.Plans
            .Where(p => p.Id == onboarding.PlanId)
            .Select(p => p.SmsCredit)
            .FirstOrDefaultAsync(cancellationToken);
        school.SchoolSMSBalance = initialBalance > 0 ? initialBalance : PlanDefaults.GetInitialSmsBalanceFallback();

        // School, admin and the tracked plan are committed together here; cache invalidation and
        // notification follow only after a successful save.
        await _db.SaveChangesAsync(cancellationToken);
        if (domain != null) _customDomains.Invalidate();
        await _notifier.NotifyAsync("school.added", $"New school: {school.Name}", $"{school.Name} was onboarded with admin {admin.Email}.", school.Id, cancellationToken: cancellationToken);

        // A school with a custom domain is linked at https on that domain; otherwise the
        // configured app base URL is used with any trailing slash removed, or a built-in default
        // when unset.
        var schoolUrl = !string.IsNullOrWhiteSpace(school.Domain)
            ? $"https://{school.Domain}"
            : (_configuration["App:SchoolAppBaseUrl"] ?? "https://desk.example").TrimEnd('/');
        // No subscription sentence is added to the email when the school's subscription is managed
        // manually.
        var subscriptionNote = school.ManageSubscriptionManually
            ? null
            : BuildSubscriptionNote(school.SubscriptionStatus, school.SubscriptionEndsAt);
        var html = SchoolEmails.AdminCredentialsHtml(school.Name, admin.Email, password, schoolUrl, subscriptionNote);
        await _email.SendAsync(admin.Email, null, $"{school.Name} is Live on Renvovex", html, cancellationToken);

        return school;
    }

    /// <summary>
    /// Completes a pending request when the supplied code hashes to the stored hash and the request
    /// has not expired; any of the three failures returns the same message so the cause is not
    /// revealed.
    /// </summary>
    public async Task<Result<SchoolDto>> VerifyAsync(VerifySchoolCodeRequest request, CancellationToken cancellationToken = default)
    {
        var onboarding = await _db.SchoolOnboardingRequests
            .FirstOrDefaultAsync(r => r.Id == request.OnboardingRequestId, cancellationToken);

        if (onboarding == null || onboarding.ExpiresAt < DateTimeOffset.UtcNow || onboarding.CodeHash != SecureCodeGenerator.Hash(request.Code))
        {
            return Result<SchoolDto>.Failure("Invalid or expired onboarding.");
        }

        // The stored domain is normalised again so the uniqueness check and the school both use
        // the trimmed, lowercased form.
        var domain = string.IsNullOrWhiteSpace(onboarding.Domain)
            ? null
            : onboarding.Domain.Trim().ToLowerInvariant();

        // Re-checked because another school may have taken the name, slug or domain since the
        // request was made.
        var uniquenessError = await CheckSchoolUniquenessAsync(
            onboarding.Name, onboarding.Slug, domain, cancellationToken);

        if (uniquenessError != null)
        {
            return Result<SchoolDto>.Failure(uniquenessError);
        }

        // SubscriptionEndsAt follows the same rule as in CreateSchoolAndAdminAsync: Trial without
        // a date gets 30 days from now, anything else keeps the stored value or null.
        var school = new School
        {
            Name = onboarding.Name,
            Slug = onboarding.Slug,
            Email = onboarding.Email,
            Phone = onboarding.Phone,
            AdminEmail = onboarding.AdminEmail,
            AdminPhone = onboarding.AdminPhone,
            Address = onboarding.Address,
            Motto = onboarding.Motto,
            IsActive = true,
            PlanId = onboarding.PlanId,
            SubscriptionStatus = Enum.Parse<SubscriptionStatus>(onboarding.SubscriptionStatus, true),
            SubscriptionEndsAt = onboarding.SubscriptionEndsAt ?? (Enum.Parse<SubscriptionStatus>(onboarding.SubscriptionStatus, true) == SubscriptionStatus.Trial ? DateTimeOffset.UtcNow.AddDays(30) : null),
            SchoolSMSBalance = 0,
            MaxActiveStudentsOverride = onboarding.MaxActiveStudentsOverride,
            MaxStaffOverride = onboarding.MaxStaffOverride,
            RecordRetentionYearsOverride = onboarding.RecordRetentionYearsOverride,
            FeeManagementEnabledOverride = onboarding.FeeManagementEnabledOverride,
            ParentPortalEnabledOverride = onboarding.ParentPortalEnabledOverride,
            CustomDomainEnabledOverride = onboarding.CustomDomainEnabledOverride,
            PayrollEnabledOverride = onboarding.PayrollEnabledOverride,
            ExpenseTrackingEnabledOverride = onboarding.ExpenseTrackingEnabledOverride,
            InventoryManagementEnabledOverride = onboarding.InventoryManagementEnabledOverride
        };

        // The domain is assigned only if the new school's effective limits enable custom domains;
        // otherwise verification fails and nothing is added.
        if (domain != null)
        {
            if (!school.GetEffectiveLimits().CustomDomainEnabled)
                return Result<SchoolDto>.Failure("Custom domains are not enabled for this school's plan.");
            school.Domain = domain;
        }

        // The plan must still be active at verification time; failing here returns before the
        // school is added to the context.
        var planValid = await _db.Plans.AnyAsync(p => p.Id == onboarding.PlanId && p.IsActive, cancellationToken);
        if (!planValid)
        {
            return Result<SchoolDto>.Failure("Invalid or inactive plan selected. A platform admin must add/activate a plan first.");
        }
        school.PlanId = onboarding.PlanId;

        // From here on everything is staged in the context and committed by the single save below.
        _db.Schools.Add(school);

        _slugs.Reserve(school.Slug, TenantSlugKind.School, school.Id);

        var password = SecureCodeGenerator.GeneratePassword(10);
        var admin = new SchoolUser
        {
            SchoolId = school.Id,
            Email = onboarding.AdminEmail,
            Name = "School Admin",
            PhoneNumber = onboarding.AdminPhone,
            PasswordHash = string.Empty,
            Role = SchoolUserRole.SchoolAdmin,
            IsActive = true,
            InvitationStatus = InvitationStatus.Accepted,
            PasswordChangeRequired = true
        };
        admin.PasswordHash = _passwordHasher.HashPassword(admin, password);
        _db.SchoolUsers.Add(admin);

        // Removing the request in the same save as the school means it cannot be verified a second
        // time once the school exists.
        _db.SchoolOnboardingRequests.Remove(onboarding);

        // The balance was initialised to 0 above, so this branch runs and seeds the balance from
        // the plan credit or the fallback.
        if (school.SchoolSMSBalance <= 0)
        {
            var initialBalance = await _db.Plans
                .Where(p => p.Id == onboarding.PlanId)
                .Select(p => p.SmsCredit)
                .FirstOrDefaultAsync(cancellationToken);
            school.SchoolSMSBalance = initialBalance > 0 ? initialBalance : PlanDefaults.GetInitialSmsBalanceFallback();
        }

        // Cache invalidation, notification and the credentials email all happen only after the
        // school is committed.
        await _db.SaveChangesAsync(cancellationToken);
        if (domain != null) _customDomains.Invalidate();
        await _notifier.NotifyAsync("school.added", $"New school: {school.Name}", $"{school.Name} was onboarded with admin {admin.Email}.", school.Id, cancellationToken: cancellationToken);

        var schoolUrl = !string.IsNullOrWhiteSpace(school.Domain)
            ? $"https://{school.Domain}"
            : (_configuration["App:SchoolAppBaseUrl"] ?? "https://desk.example").TrimEnd('/');
        var subscriptionNote = school.ManageSubscriptionManually
            ? null
            : BuildSubscriptionNote(school.SubscriptionStatus, school.SubscriptionEndsAt);
        var html = SchoolEmails.AdminCredentialsHtml(school.Name, admin.Email, password, schoolUrl, subscriptionNote);

        await _email.SendAsync(admin.Email, null, $"{school.Name} is Live on Renvovex", html, cancellationToken);

        return Result<SchoolDto>.Success(SchoolService.Map(school));
    }

    /// <summary>
    /// Finalize a school once its onboarding subscription invoice has been paid.
    /// </summary>
    public async Task<Result<SchoolDto>> FinalizePaidAsync(
        Guid onboardingRequestId,
        string invoiceReference,
        CancellationToken cancellationToken = default)
    {
        // Finalises after payment without any code check; only existence and expiry are tested.
        var onboarding = await _db.SchoolOnboardingRequests
            .FirstOrDefaultAsync(o => o.Id == onboardingRequestId, cancellationToken);

        // An expired request cannot be finalised even if its invoice was paid; the request stays
        // stored.
        if (onboarding == null || onboarding.ExpiresAt < DateTimeOffset.UtcNow)
        {
            return Result<SchoolDto>.Failure("Invalid or expired onboarding.");
        }

        var domain = string.IsNullOrWhiteSpace(onboarding.Domain)
            ? null
            : onboarding.Domain.Trim().ToLowerInvariant();

        var uniquenessError = await CheckSchoolUniquenessAsync(
            onboarding.Name, onboarding.Slug, domain, cancellationToken);

        if (uniquenessError != null)
        {
            return Result<SchoolDto>.Failure(uniquenessError);
        }

        // Plan validity is checked before the school is built, so an inactive plan leaves the
        // context untouched.
        var planValid = await _db.Plans.AnyAsync(p => p.Id == onboarding.PlanId && p.IsActive, cancellationToken);
        if (!planValid)
        {
            return Result<SchoolDto>.Failure("Invalid or inactive plan selected. A platform admin must add/activate a plan first.");
        }

        var school = new School
        {
            Name = onboarding.Name,
            Slug = onboarding.Slug,
            Email = onboarding.Email,
            Phone = onboarding.Phone,
            AdminEmail = onboarding.AdminEmail,
            AdminPhone = onboarding.AdminPhone,
            Address = onboarding.Address,
            Motto = onboarding.Motto,
            IsActive = true,
            PlanId = onboarding.PlanId,
            SubscriptionStatus = Enum.Parse<SubscriptionStatus>(onboarding.SubscriptionStatus, true),
            SubscriptionEndsAt = onboarding.SubscriptionEndsAt ?? (Enum.Parse<SubscriptionStatus>(onboarding.SubscriptionStatus, true) == SubscriptionStatus.Trial ? DateTimeOffset.UtcNow.AddDays(30) : null),
            SchoolSMSBalance = 0,
            MaxActiveStudentsOverride = onboarding.MaxActiveStudentsOverride,
            MaxStaffOverride = onboarding.MaxStaffOverride,
            RecordRetentionYearsOverride = onboarding.RecordRetentionYearsOverride,
            FeeManagementEnabledOverride = onboarding.FeeManagementEnabledOverride,
            ParentPortalEnabledOverride = onboarding.ParentPortalEnabledOverride,
            CustomDomainEnabledOverride = onboarding.CustomDomainEnabledOverride,
            PayrollEnabledOverride = onboarding.PayrollEnabledOverride,
            ExpenseTrackingEnabledOverride = onboarding.ExpenseTrackingEnabledOverride,
            InventoryManagementEnabledOverride = onboarding.InventoryManagementEnabledOverride,
            Domain = domain
        };

        // Unlike VerifyAsync, the domain is set directly without consulting the school's effective
        // limits.
        _db.Schools.Add(school);

        _slugs.Reserve(school.Slug, TenantSlugKind.School, school.Id);

        var password = SecureCodeGenerator.GeneratePassword(10);
        var admin = new SchoolUser
        {
            SchoolId = school.Id,
            Email = onboarding.AdminEmail,
            Name = "School Admin",
            PhoneNumber = onboarding.AdminPhone,
            PasswordHash = string.Empty,
            Role = SchoolUserRole.SchoolAdmin,
            IsActive = true,
            InvitationStatus = InvitationStatus.Accepted,
            PasswordChangeRequired = true
        };
        admin.PasswordHash = _passwordHasher.HashPassword(admin, password);
        _db.SchoolUsers.Add(admin);

        // Matches the invoice linked to this request or one carrying the given reference,
        // whichever the database returns first; only that invoice is attached to the new school
        // and its PaidAt is not changed here.
        var invoice = await _db.Invoices
            .FirstOrDefaultAsync(i => i.OnboardingRequestId == onboarding.Id || i.Reference == invoiceReference, cancellationToken);
        if (invoice != null)
        {
            invoice.SchoolId = school.Id;
        }

        // Timestamps are set on the request just before it is marked for deletion in the same
        // save.
        onboarding.PaidAt = DateTimeOffset.UtcNow;
        onboarding.CompletedAt = DateTimeOffset.UtcNow;
        _db.SchoolOnboardingRequests.Remove(onboarding);

        if (school.SchoolSMSBalance <= 0)
        {
            var initialBalance = await _db.Plans
                .Where(p => p.Id == onboarding.PlanId)
                .Select(p => p.SmsCredit)
                .FirstOrDefaultAsync(cancellationToken);
            school.SchoolSMSBalance = initialBalance > 0 ? initialBalance : PlanDefaults.GetInitialSmsBalanceFallback();
        }

        // One save commits the school, admin, invoice link and request deletion together.
        await _db.SaveChangesAsync(cancellationToken);
        if (domain != null) _customDomains.Invalidate();
        await _notifier.NotifyAsync("school.added", $"New school: {school.Name}", $"{school.Name} was onboarded with admin {admin.Email}.", school.Id, cancellationToken: cancellationToken);

        var schoolUrl = !string.IsNullOrWhiteSpace(school.Domain)
            ? $"https://{school.Domain}"
            : (_configuration["App:SchoolAppBaseUrl"] ?? "https://desk.example").TrimEnd('/');
        var subscriptionNote = school.ManageSubscriptionManually
            ? null
            : BuildSubscriptionNote(school.SubscriptionStatus, school.SubscriptionEndsAt);
        var html = SchoolEmails.AdminCredentialsHtml(school.Name, admin.Email, password, schoolUrl, subscriptionNote);

        await _email.SendAsync(admin.Email, null, $"{school.Name} is Live on Renvovex", html, cancellationToken);

        return Result<SchoolDto>.Success(SchoolService.Map(school));
    }

    /// <summary>
    /// Lists stored onboarding requests newest first, with page counted from 1; for example, page 2
    /// with pageSize 20 skips 20 rows and takes the next 20.
    /// </summary>
    public async Task<PagedResult<PendingSchoolOnboardingDto>> GetPendingAsync(
        int page,
        int pageSize,
        CancellationToken cancellationToken = default)
    {
        // Left join keeps requests whose plan no longer exists; their plan code comes back null
        // and is mapped to an empty string.
        var query =
            from o in _db.SchoolOnboardingRequests.AsNoTracking()
            join p in _db.Plans.AsNoTracking() on o.PlanId equals p.Id into plans
            from p in plans.DefaultIfEmpty()
            orderby o.CreatedAt descending
            select new { o, PlanCode = p != null ? p.Code : null };

        // The total is counted on the unpaged query, so it reflects every stored request
        // regardless of the page.
        var total = await query.CountAsync(cancellationToken);
        var rows = await query
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync(cancellationToken);

        // Mapping runs in memory after the page is loaded, copying invoice details such as
        // provider, amount, URL and due date alongside reminder count and expiry.
        var items = rows
            .Select(r => new PendingSchoolOnboardingDto
            {
                Id = r.o.Id,
                Name = r.o.Name,
                Slug = r.o.Slug,
                AdminEmail = r.o.AdminEmail,
                AdminPhone = r.o.AdminPhone,
                PlanCode = r.PlanCode ?? string.Empty,
                SubscriptionStatus = r.o.SubscriptionStatus,
                InvoiceProvider = r.o.InvoiceProvider,
                InvoiceAmountMinor = r.o.InvoiceAmountMinor,
                InvoicePaymentUrl = r.o.InvoicePaymentUrl,
                InvoiceDueAt = r.o.InvoiceDueAt,
                ReminderCount = r.o.ReminderCount,
                ExpiresAt = r.o.ExpiresAt,
                CreatedAt = r.o.CreatedAt
            })
            .ToList();

        return new PagedResult<PendingSchoolOnboardingDto> { Items = items, TotalCount = total, Page = page, PageSize = pageSize };
    }

    /// <summary>
    /// Marks a request as paid and creates the school, with no expiry check, so an expired request
    /// can still be completed this way.
    /// </summary>
    public async Task<Result<SchoolDto>> MarkPaidAsync(Guid onboardingRequestId, CancellationToken cancellationToken = default)
    {
        var onboarding = await _db.SchoolOnboardingRequests
            .FirstOrDefaultAsync(o => o.Id == onboardingRequestId, cancellationToken);

        if (onboarding == null)
        {
            return Result<SchoolDto>.Failure("Onboarding request not found.");
        }

        var domain = string.IsNullOrWhiteSpace(onboarding.Domain)
            ? null
            : onboarding.Domain.Trim().ToLowerInvariant();

        // Uniqueness and plan checks are done here because CreateSchoolAndAdminAsync runs neither.
        var uniquenessError = await CheckSchoolUniquenessAsync(onboarding.Name, onboarding.Slug, domain, cancellationToken);
        if (uniquenessError != null)
        {
            return Result<SchoolDto>.Failure(uniquenessError);
        }

        var planValid = await _db.Plans.AnyAsync(p => p.Id == onboarding.PlanId && p.IsActive, cancellationToken);
        if (!planValid)
        {
            return Result<SchoolDto>.Failure("Invalid or inactive plan selected. A platform admin must add/activate a plan first.");
        }

        // This call already saves the school and admin, notifies and sends the credentials email,
        // before the invoice link and request removal below are saved separately.
        var school = await CreateSchoolAndAdminAsync(onboarding, cancellationToken);

        // Link the subscription invoice to the tenant school created above.
        var invoice = await _db.Invoices.FirstOrDefaultAsync(i => i.OnboardingRequestId == onboarding.Id, cancellationToken);
        if (invoice != null)
        {
            invoice.SchoolId = school.Id;
            // An existing payment time is kept; only a missing one is set to now.
            invoice.PaidAt ??= DateTimeOffset.UtcNow;
        }

        // The request is timestamped and then deleted in the second save, together with the
        // invoice changes.
        onboarding.PaidAt = DateTimeOffset.UtcNow;
        onboarding.CompletedAt = DateTimeOffset.UtcNow;
        _db.SchoolOnboardingRequests.Remove(onboarding);
        await _db.SaveChangesAsync(cancellationToken);

        return Result<SchoolDto>.Success(SchoolService.Map(school));
    }

    /// <summary>
    /// Deletes only the onboarding request; no invoice or school is touched.
    /// </summary>
    public async Task<Result> DeleteAsync(Guid onboardingRequestId, CancellationToken cancellationToken = default)
    {
        var onboarding = await _db.SchoolOnboardingRequests
            .FirstOrDefaultAsync(o => o.Id == onboardingRequestId, cancellationToken);

        if (onboarding == null)
        {
            return Result.Failure("Onboarding request not found.");
        }

        _db.SchoolOnboardingRequests.Remove(onboarding);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Checks whether a school name, slug, or domain is already taken. Returns a
    /// user-facing message naming the conflicting field, or <c>null</c> if available.
    /// </summary>
    public async Task<string?> CheckSchoolUniquenessAsync(
        string name, string slug, string? domain, CancellationToken cancellationToken = default)
    {
        // Name comparison lowercases both sides, so names differing only in case clash.
        if (await _db.Schools.AnyAsync(s => s.Name.ToLower() == name.ToLower(), cancellationToken))
            return "A school with this name already exists.";

        // Slug availability is decided by the slug service, whose message is returned unchanged.
        var slugError = await _slugs.CheckAvailableAsync(slug, 1, cancellationToken);
        if (slugError != null)
            return slugError;

        // Domain matching is exact, so it relies on callers passing a trimmed, lowercased domain;
        // a null domain skips this check.
        if (domain != null && await _db.Schools.AnyAsync(s => s.Domain == domain, cancellationToken))
            return "A school with this domain already exists.";

        // Null means name, slug and domain are all free.
        return null;
    }

    /// <summary>
    /// Picks the subscription sentence for the credentials email from the status and optional end
    /// date.
    /// </summary>
    private static string BuildSubscriptionNote(SubscriptionStatus status, DateTimeOffset? endsAt)
    {
        // A null end date gives a null date string, which selects the date-free branches below.
        var date = endsAt?.ToString("dd MMM yyyy");
        // Trial and Active each have a dated and undated form, with undated Active covered by the
        // default arm; every other status also gets the generic active sentence.
        return status switch
        {
            SubscriptionStatus.Trial when date != null =>
                $"You're on a free trial that ends on {date}.",
            SubscriptionStatus.Trial =>
                "You're on a free trial.",
            SubscriptionStatus.Active when date != null =>
                $"Your subscription is active until {date}.",
            _ =>
                "Your subscription is active."
        };
    }

    /// <summary>
    /// Projects a school into its DTO with identity, contact, branding and status fields only.
    /// </summary>
    private static SchoolDto Map(School s) => new()
    {
        Id = s.Id,
        Name = s.Name,
        Slug = s.Slug,
        Domain = s.Domain,
        LogoUrl = s.LogoUrl,
        Email = s.Email,
        Phone = s.Phone,
        Address = s.Address,
        Motto = s.Motto,
        IsActive = s.IsActive,
        CreatedAt = s.CreatedAt
    };
}
