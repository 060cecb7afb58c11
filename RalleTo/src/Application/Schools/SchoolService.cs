/*
 * Reads and updates per-school settings held on School entities: branding looked up by slug or
 * domain, plus profile, fee collection, notification, report card and color settings. Reads use
 * AsNoTracking and return null when no school matches. Updates load a tracked school, check the
 * request against the school's current state, copy fields and save once. They then return a Result
 * wrapping a freshly mapped DTO, or a Failure message without saving. Fee collection and
 * notification contacts depend on each other: fees can't be switched on without both contacts, and
 * neither contact can be cleared while fees are on.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Domain.Entities;
using EvvoRix.Payments;
using System.Text.RegularExpressions;

namespace RalleTo.Application.Schools;

public class SchoolService(IApplicationDbContext db, IFileProxyService files, IActivityLogger activityLogger, IOptions<PaystackSettings> paystackSettings) : ISchoolService
{
    /// <summary>
    /// Read once at construction; only PlatformFeePercent is used, when building fee settings DTOs.
    /// </summary>
    private readonly PaystackSettings _paystackSettings = paystackSettings.Value;

    /// <summary>
    /// The slug is trimmed and lowercased, so " Oak-Hill " becomes "oak-hill", then compared for
    /// exact equality with the stored Slug. The projection runs inside the query, so only the DTO's
    /// columns are read, and the first match or null is returned. A null slug throws on Trim.
    /// </summary>
    public async Task<SchoolBrandingDto?> GetBrandingBySlugAsync(string slug, CancellationToken cancellationToken = default)
    {
        var normalized = slug.Trim().ToLowerInvariant();

        return await db.Schools.Where(s => s.Slug == normalized)
            .Select(s => new SchoolBrandingDto
            {
                Id = s.Id,
                Name = s.Name,
                Slug = s.Slug,
                LogoUrl = s.LogoUrl,
                Email = s.Email,
                Phone = s.Phone,
                Address = s.Address,
                Motto = s.Motto,
            })
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Same normalisation and projection as the slug lookup, matched against the stored Domain
    /// instead.
    /// </summary>
    public async Task<SchoolBrandingDto?> GetBrandingByDomainAsync(string domain, CancellationToken cancellationToken = default)
    {
        var normalized = domain.Trim().ToLowerInvariant();

        return await db.Schools.Where(s => s.Domain == normalized)
            .Select(s => new SchoolBrandingDto
            {
                Id = s.Id,
                Name = s.Name,
                Slug = s.Slug,
                LogoUrl = s.LogoUrl,
                Email = s.Email,
                Phone = s.Phone,
                Address = s.Address,
                Motto = s.Motto,
            })
            .FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<SchoolDto?> GetByIdAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        // PlanRef is included because Map reads its Name; without it Plan would come back as an
        // empty string.
        var school = await db.Schools.AsNoTracking().Include(s => s.PlanRef).FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        return school is null ? null : Map(school);
    }

    public async Task<Result<SchoolDto>> UpdateProfileAsync(Guid schoolId, UpdateSchoolProfileRequest request, CancellationToken cancellationToken = default)
    {
        // Loaded with tracking so the assignments below are picked up by SaveChangesAsync.
        var school = await db.Schools.Include(s => s.PlanRef).FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
        {
            return Result<SchoolDto>.Failure("School not found.");
        }

        // Name is trimmed before both the duplicate check and the assignment, so "  Oak Hill " is
        // stored and compared as "Oak Hill".
        var name = request.Name.Trim();

        // Only check when the name is actually changing.
        if (!string.Equals(name, school.Name, StringComparison.OrdinalIgnoreCase) &&
            await db.Schools.AnyAsync(s => s.Id != schoolId && s.Name.ToLower() == name.ToLower(), cancellationToken))
        {
            // Reached only when the new name differs from the current one ignoring case, and
            // another school's lowercased name equals it. A case-only rename such as "oak hill" to
            // "Oak Hill" skips the query and is saved.
            return Result<SchoolDto>.Failure("A school with this name already exists.");
        }

        school.Name = name;
        school.Email = request.Email.TrimToNull();
        school.Phone = request.Phone.TrimToNull();
        // Address is trimmed without a null check, unlike Motto, which stays null when not
        // supplied and becomes an empty string when only whitespace is sent.
        school.Address = request.Address.Trim();
        school.Motto = request.Motto?.Trim();

        // With no logo in the request the existing LogoUrl is kept. Otherwise the upload runs
        // before saving, and the URL it returns is persisted with the other profile fields.
        if (request.Logo is not null)
        {
            school.LogoUrl = await files.UploadAsync(schoolId, request.Logo.OpenReadStream(), "logo", request.Logo.FileName, request.Logo.ContentType, cancellationToken: cancellationToken);
        }

        // One save covers every field set above.
        await db.SaveChangesAsync(cancellationToken);
        return Result<SchoolDto>.Success(Map(school));
    }

    public async Task<FeeSettingsDto?> GetFeeSettingsAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        // PlanRef is included so the school's plan reference is populated before
        // GetEffectiveLimits is called during mapping.
        var school = await db.Schools.AsNoTracking().Include(s => s.PlanRef).FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        return school is null ? null : MapFeeSettings(school);
    }

    public async Task<Result<FeeSettingsDto>> UpdateFeeSettingsAsync(Guid schoolId, UpdateFeeSettingsRequest request, CancellationToken cancellationToken = default)
    {
        var school = await db.Schools.Include(s => s.PlanRef).FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
        {
            return Result<FeeSettingsDto>.Failure("School not found.");
        }

        // Turning either flag on requires a plan with fee management. Sending both as false always
        // passes, so a school on a lower plan can still switch collection off.
        if ((request.CollectFees || request.PassCollectionFeesTaxToParent) && !school.GetEffectiveLimits().FeeManagementEnabled)
        {
            return Result<FeeSettingsDto>.Failure("Online fee collection requires the Pro or Enterprise plan.");
        }

        // Only CollectFees needs both notification contacts. The pass-through flag alone can be
        // set without them.
        if (request.CollectFees && (string.IsNullOrWhiteSpace(school.NotificationEmail) || string.IsNullOrWhiteSpace(school.NotificationPhone)))
        {
            return Result<FeeSettingsDto>.Failure("A notification email and phone number are required to collect fees online - set them under Notifications first.");
        }

        // Both flags are written together. The pass-through flag is stored in
        // PaystackPassFeesToParent.
        school.CollectFees = request.CollectFees;
        school.PaystackPassFeesToParent = request.PassCollectionFeesTaxToParent;
        await db.SaveChangesAsync(cancellationToken);

        return Result<FeeSettingsDto>.Success(MapFeeSettings(school));
    }

    /// <summary>
    /// An instance member rather than static because it reads the configured platform fee percent.
    /// HasNotificationContact is true only when both email and phone are non-blank, matching the
    /// check in UpdateFeeSettingsAsync.
    /// </summary>
    private FeeSettingsDto MapFeeSettings(School s) => new()
    {
        CollectFees = s.CollectFees,
        PassCollectionFeesTaxToParent = s.PaystackPassFeesToParent,
        FeeManagementEnabled = s.GetEffectiveLimits().FeeManagementEnabled,
        PlatformFeePercent = _paystackSettings.PlatformFeePercent,
        HasNotificationContact = !string.IsNullOrWhiteSpace(s.NotificationEmail) && !string.IsNullOrWhiteSpace(s.NotificationPhone),
    };

    public async Task<NotificationSettingsDto?> GetNotificationSettingsAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        // No PlanRef include here, as nothing plan-related is mapped.
        var school = await db.Schools.AsNoTracking().FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        return school is null ? null : MapNotificationSettings(school);
    }

    /// <summary>
    /// actor is used only as the name recorded on each activity log entry.
    /// </summary>
    public async Task<Result<NotificationSettingsDto>> UpdateNotificationSettingsAsync(Guid schoolId, UpdateNotificationSettingsRequest request, string actor, CancellationToken cancellationToken = default)
    {
        var school = await db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
        {
            return Result<NotificationSettingsDto>.Failure("School not found.");
        }

        // Null-conditional trims keep a missing contact as null instead of throwing.
        var notificationEmail = request.NotificationEmail?.Trim();
        var notificationPhone = request.NotificationPhone?.Trim();

        // The reverse of the fee settings rule. It is checked against the school's current
        // CollectFees, so contacts can be cleared only after fee collection is off.
        if (school.CollectFees && (string.IsNullOrWhiteSpace(notificationEmail) || string.IsNullOrWhiteSpace(notificationPhone)))
        {
            return Result<NotificationSettingsDto>.Failure("A notification email and phone number are required while online fee collection is on.");
        }

        // The phone is optional, but when given it must be exactly ten ASCII digits after
        // trimming. "0241234567" passes, while "024 123 4567" or "+14155550123" fails.
        if (!string.IsNullOrWhiteSpace(notificationPhone) && !Regex.IsMatch(notificationPhone, @"^[0-9]{10}$"))
        {
            return Result<NotificationSettingsDto>.Failure("The notification phone number must be exactly 10 digits.");
        }

        // The pattern match treats null as valid, and null turns the alert off as the log message
        // below shows. Zero is also accepted; only negative values are rejected.
        if (request.SmsLowBalanceAlertThreshold is < 0)
        {
            return Result<NotificationSettingsDto>.Failure("The SMS low balance threshold can't be negative.");
        }

        // Whitespace-only contacts are stored as null, so the blank checks elsewhere treat them as
        // absent.
        school.NotificationEmail = string.IsNullOrWhiteSpace(notificationEmail) ? null : notificationEmail;
        school.NotificationPhone = string.IsNullOrWhiteSpace(notificationPhone) ? null : notificationPhone;

        // The change flags must be computed before the assignments below overwrite the school's
        // values; afterwards every comparison would be equal.
        var pushChanged = request.AttendanceAbsentPushEnabled != school.AttendanceAbsentPushEnabled;
        var smsChanged = request.AttendanceAbsentSmsEnabled != school.AttendanceAbsentSmsEnabled;
        var classReminderPushChanged = request.ClassReminderPushEnabled != school.ClassReminderPushEnabled;
        var classReminderSmsChanged = request.ClassReminderSmsEnabled != school.ClassReminderSmsEnabled;
        var smsThresholdChanged = request.SmsLowBalanceAlertThreshold != school.SmsLowBalanceAlertThreshold;
        school.AttendanceAbsentPushEnabled = request.AttendanceAbsentPushEnabled;
        school.AttendanceAbsentSmsEnabled = request.AttendanceAbsentSmsEnabled;
        school.ClassReminderPushEnabled = request.ClassReminderPushEnabled;
        school.ClassReminderSmsEnabled = request.ClassReminderSmsEnabled;
        school.SmsLowBalanceAlertThreshold = request.SmsLowBalanceAlertThreshold;

        // Changing the threshold re-arms the low balance alert.
        if (smsThresholdChanged)
        {
            // This also happens when the threshold is cleared to null.
            school.SmsLowBalanceAlertSent = false;
        }

        // Saving comes before logging, so entries describe changes already persisted. A failure in
        // LogAsync leaves the settings saved.
        await db.SaveChangesAsync(cancellationToken);

        // Each changed setting gets its own entry under the same action key. Toggling both absence
        // push and SMS in one request writes two entries.
        if (pushChanged)
        {
            await activityLogger.LogAsync(schoolId, actor, "notification_settings.changed",
                $"{(school.AttendanceAbsentPushEnabled ? "enabled" : "disabled")} push alerts to parents for absent attendance", cancellationToken: cancellationToken);
        }

        if (smsChanged)
        {
            await activityLogger.LogAsync(schoolId, actor, "notification_settings.changed",
                $"{(school.AttendanceAbsentSmsEnabled ? "enabled" : "disabled")} SMS alerts to emergency contacts for absent attendance", cancellationToken: cancellationToken);
        }

        if (classReminderPushChanged)
        {
            await activityLogger.LogAsync(schoolId, actor, "notification_settings.changed",
                $"{(school.ClassReminderPushEnabled ? "enabled" : "disabled")} push reminders to teachers before their classes start", cancellationToken: cancellationToken);
        }

        if (classReminderSmsChanged)
        {
            await activityLogger.LogAsync(schoolId, actor, "notification_settings.changed",
                $"{(school.ClassReminderSmsEnabled ? "enabled" : "disabled")} SMS reminders to teachers before their classes start", cancellationToken: cancellationToken);
        }

        if (smsThresholdChanged)
        {
            // The message uses the new value: a number such as 50 gives "set ... to 50 credits",
            // and null gives the turned-off message.
            await activityLogger.LogAsync(schoolId, actor, "notification_settings.changed",
                school.SmsLowBalanceAlertThreshold is not null
                    ? $"set the SMS low balance alert threshold to {school.SmsLowBalanceAlertThreshold} credits"
                    : "turned off the SMS low balance alert", cancellationToken: cancellationToken);
        }

        // The DTO is mapped from the tracked entity after the save, so it reflects the stored
        // values.
        return Result<NotificationSettingsDto>.Success(MapNotificationSettings(school));
    }

    private static NotificationSettingsDto MapNotificationSettings(School s) => new()
    {
        NotificationEmail = s.NotificationEmail,
        NotificationPhone = s.NotificationPhone,
        AttendanceAbsentPushEnabled = s.AttendanceAbsentPushEnabled,
        AttendanceAbsentSmsEnabled = s.AttendanceAbsentSmsEnabled,
        ClassReminderPushEnabled = s.ClassReminderPushEnabled,
        ClassReminderSmsEnabled = s.ClassReminderSmsEnabled,
        SmsLowBalanceAlertThreshold = s.SmsLowBalanceAlertThreshold,
    };

    public async Task<ReportCardSettingsDto?> GetReportCardSettingsAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        var school = await db.Schools.AsNoTracking().FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        // Only the position flag is exposed, built inline rather than through a mapping helper.
        return school is null ? null : new ReportCardSettingsDto { ShowPositionOnReportCard = school.ShowPositionOnReportCard };
    }

    public async Task<Result<ReportCardSettingsDto>> UpdateReportCardSettingsAsync(Guid schoolId, UpdateReportCardSettingsRequest request, string actor, CancellationToken cancellationToken = default)
    {
        var school = await db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
        {
            return Result<ReportCardSettingsDto>.Failure("School not found.");
        }

        // Compared before assignment so that an unchanged request saves but writes no activity
        // entry.
        var changed = request.ShowPositionOnReportCard != school.ShowPositionOnReportCard;
        school.ShowPositionOnReportCard = request.ShowPositionOnReportCard;

        await db.SaveChangesAsync(cancellationToken);

        if (changed)
        {
            // Logged after saving, with the same ordering as the notification settings entries.
            await activityLogger.LogAsync(schoolId, actor, "report_card_settings.changed",
                $"{(school.ShowPositionOnReportCard ? "enabled" : "disabled")} class position on terminal report cards", cancellationToken: cancellationToken);
        }

        return Result<ReportCardSettingsDto>.Success(new ReportCardSettingsDto { ShowPositionOnReportCard = school.ShowPositionOnReportCard });
    }

    public async Task<SchoolColorsDto?> GetColorsAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        var school = await db.Schools.AsNoTracking().FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        return school is null ? null : new SchoolColorsDto
        {
            PrimaryColor = school.PrimaryColor,
            SecondaryColor = school.SecondaryColor,
        };
    }

    public async Task<Result<SchoolColorsDto>> UpdateColorsAsync(Guid schoolId, UpdateSchoolColorsRequest request, CancellationToken cancellationToken = default)
    {
        var school = await db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
        {
            return Result<SchoolColorsDto>.Failure("School not found.");
        }

        // Colors are trimmed, and blank values clear the stored color to null. No format check is
        // applied to the text.
        school.PrimaryColor = string.IsNullOrWhiteSpace(request.PrimaryColor) ? null : request.PrimaryColor.Trim();
        school.SecondaryColor = string.IsNullOrWhiteSpace(request.SecondaryColor) ? null : request.SecondaryColor.Trim();

        await db.SaveChangesAsync(cancellationToken);
        return Result<SchoolColorsDto>.Success(new SchoolColorsDto
        {
            PrimaryColor = school.PrimaryColor,
            SecondaryColor = school.SecondaryColor,
        });
    }

    /// <summary>
    /// Internal and static so other code in the assembly can map a School without a service
    /// instance. Effective limits are computed once and copied field by field. Plan is an empty
    /// string when PlanRef is null or wasn't loaded.
    /// </summary>
    internal static SchoolDto Map(School s)
    {
        var limits = s.GetEffectiveLimits();
        return new SchoolDto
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
            PrimaryColor = s.PrimaryColor,
            SecondaryColor = s.SecondaryColor,
            CollectFees = s.CollectFees,
            PassCollectionFeesTaxToParent = s.PaystackPassFeesToParent,
            SchoolSMSBalance = s.SchoolSMSBalance,
            CreatedAt = s.CreatedAt,
            Plan = s.PlanRef != null ? s.PlanRef.Name : string.Empty,
            MaxActiveStudents = limits.MaxActiveStudents,
            MaxStaff = limits.MaxStaff,
            RecordRetentionYears = limits.RecordRetentionYears,
            FeeManagementEnabled = limits.FeeManagementEnabled,
            ParentPortalEnabled = limits.ParentPortalEnabled,
            CustomDomainEnabled = limits.CustomDomainEnabled,
            ExpenseTrackingEnabled = limits.ExpenseTrackingEnabled,
            InventoryManagementEnabled = limits.InventoryManagementEnabled,
            AiDraftingEnabled = limits.AiDraftingEnabled,
            WhatsAppNotificationsEnabled = limits.WhatsAppNotificationsEnabled,
            AssessEnabled = limits.AssessEnabled,
        };
    }
}
