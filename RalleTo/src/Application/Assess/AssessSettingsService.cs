/*
 * Loads and edits an Assess organisation's settings page. Each public method loads the
 * organisation with its plan by id. The write methods then check input and what AssessEntitlements
 * says the plan allows, assign the entity's fields, and save through the db context. Successful
 * results are built by MapAsync from the saved entity. Changing the address also swaps the
 * organisation's TenantSlugs reservation rows through ISlugService. Logo and banner changes go
 * through IFileProxyService, and the old file is deleted only after the new URL has been saved.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Application.Slugs;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public partial class AssessSettingsService(
    IApplicationDbContext db,
    ISlugService slugs,
    IFileProxyService files,
    Microsoft.Extensions.Configuration.IConfiguration config) : IAssessSettingsService
{
    /// <summary>วันที่ต้องรอหลังเปลี่ยน address ของหน้าสอบ — กัน URL เก่าที่แชร์ไปแล้ว</summary>
    public static readonly TimeSpan SlugCooldown = TimeSpan.FromDays(30);

    /// <summary>
    /// 2 MB is 2,097,152 bytes; an upload of exactly that size passes and one byte more fails.
    /// </summary>
    private const long MaxLogoBytes = 2 * 1024 * 1024;
    /// <summary>
    /// Compared against the lower-cased content type, so "IMAGE/PNG" is accepted; SetBannerAsync
    /// checks against this same list.
    /// </summary>
    private static readonly string[] LogoTypes = ["image/png", "image/jpeg", "image/webp"];
    /// <summary>
    /// 4 MB is 4,194,304 bytes, the banner's own cap, twice the logo's.
    /// </summary>
    private const long MaxBannerBytes = 4 * 1024 * 1024;

    private readonly IApplicationDbContext _db = db;
    private readonly ISlugService _slugs = slugs;
    private readonly IFileProxyService _files = files;
    /// <summary>
    /// Read once per instance from App:AssessAppBaseUrl, with a built-in fallback. Trailing slashes
    /// are trimmed, so a configured value ending in "/" reaches the DTO's BaseAddress without it.
    /// </summary>
    private readonly string _baseUrl = (config["App:AssessAppBaseUrl"] ?? "https://assess.renvovex.com").TrimEnd('/');

    /// <summary>
    /// Read-only lookup: AsNoTracking means nothing loaded here is saved back, and a missing
    /// organisation yields null rather than a failure Result.
    /// </summary>
    public async Task<AssessOrgSettingsDto?> GetAsync(Guid organizationId, CancellationToken cancellationToken = default)
    {
        var org = await _db.AssessOrganizations.AsNoTracking()
            .Include(o => o.AssessPlan)
            .FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);

        return org is null ? null : await MapAsync(org, cancellationToken);
    }

    /// <summary>
    /// This method saves only at its end. The name is assigned before the colour checks, but a
    /// later Failure returns before SaveChangesAsync, so nothing is written by this call.
    /// </summary>
    public async Task<Result<AssessOrgSettingsDto>> UpdateAsync(
        Guid organizationId, UpdateAssessOrgSettingsRequest request, CancellationToken cancellationToken = default)
    {
        var org = await _db.AssessOrganizations.Include(o => o.AssessPlan)
            .FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);
        if (org is null) return Result<AssessOrgSettingsDto>.Failure("Organisation not found.");

        // ค่าที่ส่งมาเป็นชื่อ enum — ตรวจเป็น enum ไม่เชื่อสตริงตรง ๆ
        if (!Enum.TryParse(request.DefaultResultsVisibility, true, out AssessResultsVisibility visibility)
            || !Enum.TryParse(request.DefaultNavigationMode, true, out AssessNavigationMode navigation))
            return Result<AssessOrgSettingsDto>.Failure("Those defaults are not valid.");

        // SchoolStudents parses as a valid value but is refused as an organisation-wide default.
        // Case is ignored as in the parses above.
        if (!Enum.TryParse(request.DefaultAccessMode, true, out AssessAccessMode accessMode)
            || accessMode == AssessAccessMode.SchoolStudents)
            return Result<AssessOrgSettingsDto>.Failure("Choose personal codes, a shared code or an open address as the default way in.");

        // Null means no limit and skips the check; 0 or 51 fail, while 1 and 50 pass.
        if (request.DefaultMaxTabSwitches is { } switches && (switches < 1 || switches > 50))
            return Result<AssessOrgSettingsDto>.Failure("Hand in after between 1 and 50 times leaving the page, or leave it empty.");

        // Same pattern: null leaves the time open, otherwise 1 to 600 minutes, so 600 passes and
        // 601 fails.
        if (request.DefaultDurationMinutes is { } duration && (duration < 1 || duration > 600))
            return Result<AssessOrgSettingsDto>.Failure("A candidate's time must be between 1 and 600 minutes, or leave it empty.");

        var name = request.Name.Trim();
        // Trimming first means a name of only spaces becomes length 0 and fails. The check also
        // runs for school-linked organisations, whose name is not written below.
        if (name.Length is > 200 or 0) return Result<AssessOrgSettingsDto>.Failure("Give the organisation a name of 200 characters or fewer.");

        // Normalisation depends on the organisation's country. The error is reported only when the
        // caller typed a non-blank phone. With a blank entry the error is ignored and whatever
        // Normalise returned is stored.
        var (phone, phoneError) = AssessPhone.Normalise(org.Country, request.ContactPhone);
        if (phoneError is not null && !string.IsNullOrWhiteSpace(request.ContactPhone))
            return Result<AssessOrgSettingsDto>.Failure(phoneError);

        // องค์กรที่ผูกกับโรงเรียนใช้ชื่อของโรงเรียน จึงไม่เปลี่ยนชื่อที่นี่
        if (org.SchoolId is null)
        {
            org.Name = name;
        }

        // สีแบรนด์เป็น styling ล้วน ๆ แต่ถูกแทรกเข้า <style> ใน CSS ของ Assess
        // (`--brand: …` ใน AssessController.CandidateCss) → ห้ามรับค่าดิบ:
        // มิฉะนั้น `</style><script src="//evil">` = XSS ทันทีบนหน้าสอบ
        var colour = string.IsNullOrWhiteSpace(request.BrandColor) ? null : request.BrandColor.Trim().ToUpperInvariant();
        // After trimming and upper-casing, "#1d4ed8" becomes "#1D4ED8" and passes. "1D4ED8",
        // "#FFF" or anything with extra characters fails, which limits the value to a hash and six
        // hex digits. Blank input becomes null and clears the colour.
        if (colour is not null && !System.Text.RegularExpressions.Regex.IsMatch(colour, "^#[0-9A-F]{6}$"))
            return Result<AssessOrgSettingsDto>.Failure("Choose a colour like #1D4ED8.");

        // สีของตัวเองต้องมีในแพ็กเกจ (ดู AssessEntitlements.cs). เทียบ "เปลี่ยน" เพราะหน้านี้ส่งค่าเดิม
        // กลับไปเซฟด้วย — สีที่ตั้งไว้ก่อนลด ห้ามหายเงียบ ๆ
        var entitlements = await AssessEntitlements.ForOrgAsync(_db, org, cancellationToken);
        // Clearing the colour (null) or resending the stored one passes on any plan; only a new
        // non-null colour needs CustomColour.
        if (colour is not null && colour != org.BrandColor && !entitlements.CustomColour)
            return Result<AssessOrgSettingsDto>.Failure(entitlements.Say(
                "Your plan does not include your own colour. Choose a plan that does under Billing.",
                "Your own colour is"));

        org.BrandColor = colour;
        org.ContactName = string.IsNullOrWhiteSpace(request.ContactName) ? null : request.ContactName.Trim();
        // เบอร์ที่ยืนยันแล้ว ย้ำเบอร์เดิมแบบเดียวกัน = ยังยืนยันอยู่ (ไม่ต้องยืนยันซ้ำทุกครั้ง)
        if (phone != org.ContactPhone) org.ContactPhoneVerifiedAt = null;
        // Storing a blank phone as whatever Normalise returned also resets verification when that
        // differs from the stored number.
        org.ContactPhone = phone;
        org.DefaultResultsVisibility = visibility;
        org.DefaultNavigationMode = navigation;
        org.DefaultBlockCopyPaste = request.DefaultBlockCopyPaste;
        org.DefaultShowTimer = request.DefaultShowTimer;
        org.DefaultShowProgressBar = request.DefaultShowProgressBar;
        org.DefaultShowQuestionNumbers = request.DefaultShowQuestionNumbers;
        org.DefaultShuffleQuestions = request.DefaultShuffleQuestions;
        org.DefaultShuffleOptions = request.DefaultShuffleOptions;
        // Free has the knobs greyed out, and we mean it.
        var strictExam = (await AssessEntitlements.ForOrgAsync(_db, org, cancellationToken)).StrictExam;
        // Without StrictExam, the three require flags are forced to false and the tab-switch limit
        // to null, whatever the request sent. A plan without it therefore loses those saved
        // defaults on the next save.
        org.DefaultRequireFullscreen = strictExam && request.DefaultRequireFullscreen;
        org.DefaultRequireSingleTab = strictExam && request.DefaultRequireSingleTab;
        org.DefaultRequireSafeExamBrowser = strictExam && request.DefaultRequireSafeExamBrowser;
        org.DefaultAllowContact = request.DefaultAllowContact;
        org.DefaultAllowResultPrint = request.DefaultAllowResultPrint;
        org.DefaultMaxTabSwitches = strictExam ? request.DefaultMaxTabSwitches : null;
        org.DefaultCollectName = request.DefaultCollectName;
        // A "required" flag sticks only when collection is on: collect=false with required=true
        // stores false for both.
        org.DefaultNameRequired = request.DefaultCollectName && request.DefaultNameRequired;
        org.DefaultCollectEmail = request.DefaultCollectEmail;
        org.DefaultEmailRequired = request.DefaultCollectEmail && request.DefaultEmailRequired;
        // The duration has no plan check, only the range check above.
        org.DefaultDurationMinutes = request.DefaultDurationMinutes;
        org.DefaultAccessMode = accessMode;
        org.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);
        // MapAsync runs after the save, so the returned DTO shows what was stored, including any
        // strict-exam fields that were forced off.
        return Result<AssessOrgSettingsDto>.Success(await MapAsync(org, cancellationToken));
    }

    /// <summary>
    /// The checks run in a fixed order: school link, then no change, then cooldown, then
    /// availability, and only then the reservation swap and save.
    /// </summary>
    public async Task<Result<AssessOrgSettingsDto>> ChangeSlugAsync(Guid organizationId, string slug, CancellationToken cancellationToken = default)
    {
        var org = await _db.AssessOrganizations.Include(o => o.AssessPlan)
            .FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);
        if (org is null) return Result<AssessOrgSettingsDto>.Failure("Organisation not found.");

        // Refused before normalising, so a school-linked organisation gets this message even for
        // its current address.
        if (org.SchoolId is not null) return Result<AssessOrgSettingsDto>.Failure("Your page address is your school's address. Change it in the school settings on the desk.");

        var next = SlugRules.Normalize(slug);
        // Compares normalised values, so resubmitting the current address in any form Normalize
        // maps to it succeeds without starting a new cooldown.
        if (next == org.Slug) return Result<AssessOrgSettingsDto>.Success(await MapAsync(org, cancellationToken));

        // Example: a change 10 days ago leaves 20 days, so this fails. The message shows the day
        // the 30-day window ends, formatted from its UTC value.
        if (org.SlugChangedAt is { } changed && changed + SlugCooldown > DateTimeOffset.UtcNow)
            return Result<AssessOrgSettingsDto>.Failure(
                $"The address was changed recently. You can change it again after {(changed + SlugCooldown).UtcDateTime:d MMMM yyyy}.");

        // A non-null string is the reason the address can't be used and goes straight to the
        // caller.
        var error = await _slugs.CheckAvailableAsync(next, 3, cancellationToken);
        if (error is not null) return Result<AssessOrgSettingsDto>.Failure(error);

        // Leave none of our own slugs behind.
        var previous = await _db.TenantSlugs
            .Where(t => t.Kind == TenantSlugKind.AssessOrganization && t.OwnerId == org.Id)
            .ToListAsync(cancellationToken);
        // All TenantSlugs rows of kind AssessOrganization owned by this organisation are removed,
        // not just the current one. The removal is staged in the context and written by the save
        // below, together with the new Slug and SlugChangedAt.
        _db.TenantSlugs.RemoveRange(previous);
        _slugs.Reserve(next, TenantSlugKind.AssessOrganization, org.Id);

        org.Slug = next;
        org.SlugChangedAt = DateTimeOffset.UtcNow;
        org.UpdatedAt = DateTimeOffset.UtcNow;
        try
        {
            // The availability check and this save are separate steps. Any DbUpdateException from
            // the save is reported as the address being taken in between.
            await _db.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateException)
        {
            return Result<AssessOrgSettingsDto>.Failure("That address was just taken. Choose another.");
        }
        return Result<AssessOrgSettingsDto>.Success(await MapAsync(org, cancellationToken));
    }

    /// <summary>
    /// Checks run as entitlement, then type, then size. The stream is handed to storage only once
    /// all three pass.
    /// </summary>
    public async Task<Result<AssessOrgSettingsDto>> SetLogoAsync(
        Guid organizationId, Stream content, string fileName, string contentType, long length,
        CancellationToken cancellationToken = default)
    {
        var org = await _db.AssessOrganizations.Include(o => o.AssessPlan)
            .FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);
        if (org is null) return Result<AssessOrgSettingsDto>.Failure("Organisation not found.");

        // Your own logo is entitled, not forbidden (see AssessEntitlements.cs).
        var entitlements = await AssessEntitlements.ForOrgAsync(_db, org, cancellationToken);
        if (!entitlements.Logo)
            return Result<AssessOrgSettingsDto>.Failure(entitlements.Say(
                "Your plan does not include your own logo. Choose a plan that does under Billing.",
                "Your own logo is"));

        if (!LogoTypes.Contains(contentType.ToLowerInvariant()))
            return Result<AssessOrgSettingsDto>.Failure("Use a PNG, JPEG or WebP image.");
        // length comes from the caller, not the stream; 0 or negative is refused, so an empty
        // upload never reaches storage.
        if (length <= 0 || length > MaxLogoBytes)
            return Result<AssessOrgSettingsDto>.Failure("Keep the logo under 2 MB.");

        var previous = org.LogoUrl;
        // The upload runs before the save. The old file is deleted only after SaveChangesAsync
        // returns, so the stored URL never points at a file this method has already removed.
        org.LogoUrl = await _files.UploadAsync(org.Id, content, "assess-logo", fileName, contentType, cancellationToken: cancellationToken);
        org.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        if (previous is not null) await _files.DeleteAsync(previous, cancellationToken);
        return Result<AssessOrgSettingsDto>.Success(await MapAsync(org, cancellationToken));
    }

    /// <summary>
    /// Needs no entitlement, so an organisation on any plan can clear a logo it has. It follows the
    /// same order as the upload: save the null URL first, then delete the stored file.
    /// </summary>
    public async Task<Result<AssessOrgSettingsDto>> RemoveLogoAsync(Guid organizationId, CancellationToken cancellationToken = default)
    {
        var org = await _db.AssessOrganizations.Include(o => o.AssessPlan)
            .FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);
        if (org is null) return Result<AssessOrgSettingsDto>.Failure("Organisation not found.");

        var previous = org.LogoUrl;
        org.LogoUrl = null;
        org.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        if (previous is not null) await _files.DeleteAsync(previous, cancellationToken);
        return Result<AssessOrgSettingsDto>.Success(await MapAsync(org, cancellationToken));
    }

    /// <summary>
    /// Mirrors SetLogoAsync, but with the Banner entitlement, the image types from LogoTypes and
    /// the larger MaxBannerBytes limit.
    /// </summary>
    public async Task<Result<AssessOrgSettingsDto>> SetBannerAsync(
        Guid organizationId, Stream content, string fileName, string contentType, long length,
        CancellationToken cancellationToken = default)
    {
        var org = await _db.AssessOrganizations.Include(o => o.AssessPlan)
            .FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);
        if (org is null) return Result<AssessOrgSettingsDto>.Failure("Organisation not found.");

        // Lessons, not locks (see AssessEntitlements.cs). A banner over the
        // default colours is a logo on Renvovex's red band.
        var entitlements = await AssessEntitlements.ForOrgAsync(_db, org, cancellationToken);
        if (!entitlements.Banner)
            return Result<AssessOrgSettingsDto>.Failure(entitlements.Say(
                "Your plan does not include a banner. It needs your own logo and colour, which you can add under Billing.",
                "A banner is"));

        if (!LogoTypes.Contains(contentType.ToLowerInvariant()))
            return Result<AssessOrgSettingsDto>.Failure("Use a PNG, JPEG or WebP image.");
        if (length <= 0 || length > MaxBannerBytes)
            return Result<AssessOrgSettingsDto>.Failure("Keep the banner under 4 MB.");

        var previous = org.BannerUrl;
        org.BannerUrl = await _files.UploadAsync(org.Id, content, "assess-banner", fileName, contentType, cancellationToken: cancellationToken);
        org.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        if (previous is not null) await _files.DeleteAsync(previous, cancellationToken);
        return Result<AssessOrgSettingsDto>.Success(await MapAsync(org, cancellationToken));
    }

    /// <summary>
    /// Mirrors RemoveLogoAsync for BannerUrl, again with no plan check.
    /// </summary>
    public async Task<Result<AssessOrgSettingsDto>> RemoveBannerAsync(Guid organizationId, CancellationToken cancellationToken = default)
    {
        var org = await _db.AssessOrganizations.Include(o => o.AssessPlan)
            .FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);
        if (org is null) return Result<AssessOrgSettingsDto>.Failure("Organisation not found.");

        var previous = org.BannerUrl;
        org.BannerUrl = null;
        org.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        if (previous is not null) await _files.DeleteAsync(previous, cancellationToken);
        return Result<AssessOrgSettingsDto>.Success(await MapAsync(org, cancellationToken));
    }

    /// <summary>The settings page's view of an organisation, with the features its plan gives it.</summary>
    private async Task<AssessOrgSettingsDto> MapAsync(AssessOrganization org, CancellationToken cancellationToken)
    {
        // Entitlements are worked out again here, so the Enabled flags reflect the plan at the
        // time of reading, not at the time of saving.
        var entitlements = await AssessEntitlements.ForOrgAsync(_db, org, cancellationToken);
        // The end of the cooldown while it is still running, else null. Example: a change 5 days
        // ago gives a value 25 days ahead; a slug never changed, or changed 31 days ago, gives
        // null.
        var slugChangeable = org.SlugChangedAt is { } changed && changed + SlugCooldown > DateTimeOffset.UtcNow
            ? changed + SlugCooldown
            : (DateTimeOffset?)null;
        // The enum defaults are returned as their names via ToString, which UpdateAsync's
        // case-insensitive TryParse reads back.
        return new AssessOrgSettingsDto
        {
            Name = org.Name,
            Slug = org.Slug,
            BaseAddress = _baseUrl,
            LogoUrl = org.LogoUrl,
            BannerUrl = org.BannerUrl,
            BannerEnabled = entitlements.Banner,
            BrandColor = org.BrandColor,
            LogoEnabled = entitlements.Logo,
            CustomColourEnabled = entitlements.CustomColour,
            SchoolLinked = org.SchoolId is not null,
            ContactName = org.ContactName,
            ContactEmail = org.ContactEmail,
            ContactPhone = org.ContactPhone,
            ConfirmationEmailsEnabled = entitlements.ConfirmationEmails,
            FileUploadsEnabled = entitlements.FileUploads,
            StrictExamEnabled = entitlements.StrictExam,
            ResumeLaterEnabled = entitlements.ResumeLater,
            CertificatesEnabled = entitlements.Certificates,
            QuestionPoolsEnabled = entitlements.QuestionPools,
            PaymentsEnabled = entitlements.Payments,
            PaymentTermsAccepted = org.PaymentTermsAcceptedAt is not null,
            DefaultResultsVisibility = org.DefaultResultsVisibility.ToString(),
            DefaultNavigationMode = org.DefaultNavigationMode.ToString(),
            DefaultBlockCopyPaste = org.DefaultBlockCopyPaste,
            DefaultShuffleQuestions = org.DefaultShuffleQuestions,
            DefaultShuffleOptions = org.DefaultShuffleOptions,
            DefaultRequireFullscreen = org.DefaultRequireFullscreen,
            DefaultRequireSingleTab = org.DefaultRequireSingleTab,
            DefaultRequireSafeExamBrowser = org.DefaultRequireSafeExamBrowser,
            DefaultAllowContact = org.DefaultAllowContact,
            DefaultAllowResultPrint = org.DefaultAllowResultPrint,
            DefaultMaxTabSwitches = org.DefaultMaxTabSwitches,
            DefaultShowTimer = org.DefaultShowTimer,
            DefaultShowProgressBar = org.DefaultShowProgressBar,
            DefaultShowQuestionNumbers = org.DefaultShowQuestionNumbers,
            DefaultCollectName = org.DefaultCollectName,
            DefaultNameRequired = org.DefaultNameRequired,
            DefaultCollectEmail = org.DefaultCollectEmail,
            DefaultEmailRequired = org.DefaultEmailRequired,
            DefaultDurationMinutes = org.DefaultDurationMinutes,
            DefaultAccessMode = org.DefaultAccessMode.ToString(),
            SlugChangeableAt = slugChangeable,
        };
    }
}
