/*
 * Models a school tenant: its identity and contact details, branding, plan link and subscription
 * state, per-school overrides of plan limits and features, payment and notification settings, and
 * admission and demo flags. GetEffectiveLimits passes overrides built from this school and a
 * snapshot of PlanRef to ResolveLimits. ResolveLimits lets each non-null override win over the
 * plan value and uses PlanDefaults when there is no plan snapshot. The two billing-recipient
 * methods build deduplicated contact lists from the notification, general and admin fields.
 */
using RalleTo.Domain.Constants;
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class School : BaseEntity
{
    public required string Name { get; set; }
    public required string Slug { get; set; }
    public string? Domain { get; set; }
    public string? ParentDomain { get; set; }
    public string? LogoUrl { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? PaystackCustomerId { get; set; }
    public string? PaystackCustomerCode { get; set; }
    public required string Address { get; set; }
    public string? Motto { get; set; }
    public bool IsActive { get; set; } = true;

    public Guid? SchoolGroupId { get; set; }
    public SchoolGroup? SchoolGroup { get; set; }

    public Guid? PlanId { get; set; }
    public Plan? PlanRef { get; set; }
    public SubscriptionStatus SubscriptionStatus { get; set; }
    public DateTimeOffset? SubscriptionEndsAt { get; set; }

    /// <summary>
    /// Null means no override. In ResolveLimits a non-null value replaces the plan or fallback
    /// limit, and that includes zero.
    /// </summary>
    public int? MaxActiveStudentsOverride { get; set; }
    public int? MaxStaffOverride { get; set; }
    public int? RecordRetentionYearsOverride { get; set; }
    public bool ManageSubscriptionManually { get; set; }

    /// <summary>
    /// Nullable so that null can mean no override. ResolveLimits lets any non-null override win
    /// over the plan's flag, whether it is true or false.
    /// </summary>
    public bool? FeeManagementEnabledOverride { get; set; }
    public bool? ParentPortalEnabledOverride { get; set; }
    public bool? CustomDomainEnabledOverride { get; set; }
    public bool? PayrollEnabledOverride { get; set; }
    public bool? ExpenseTrackingEnabledOverride { get; set; }
    public bool? InventoryManagementEnabledOverride { get; set; }
    public bool? AiDraftingEnabledOverride { get; set; }
    public bool? WhatsAppNotificationsEnabledOverride { get; set; }
    public bool? AssessEnabledOverride { get; set; }

    public string? PrimaryColor { get; set; }
    public string? SecondaryColor { get; set; }

    /// <summary>
    /// A new School object starts with an SMS balance of 100.
    /// </summary>
    public int SchoolSMSBalance { get; set; } = 100;

    public bool CollectFees { get; set; } = false;

    public PaymentProvider PaymentProvider { get; set; }

    public DateTimeOffset? LastHubtelCommissionInvoicedAt { get; set; }

    public decimal? SubscriptionPriceOverrideMajor { get; set; }

    public bool PaystackPassFeesToParent { get; set; }

    public bool AttendanceAbsentPushEnabled { get; set; } = true;
    public bool ShowPositionOnReportCard { get; set; } = true;
    public bool ClassReminderPushEnabled { get; set; } = true;

    public string? NotificationEmail { get; set; }
    public string? NotificationPhone { get; set; }
    public string? AdminEmail { get; set; }
    public string? AdminPhone { get; set; }

    public bool AttendanceAbsentSmsEnabled { get; set; }
    public bool ClassReminderSmsEnabled { get; set; }

    public int? SmsLowBalanceAlertThreshold { get; set; }
    public bool SmsLowBalanceAlertSent { get; set; }

    public long AdmissionFormFee { get; set; }
    public bool AdmissionFormFeePassToParent { get; set; }
    public AdmissionOptionalField AdmissionOptionalFields { get; set; }

    public bool IsDemo { get; set; }

    public bool SelfRegistered { get; set; }

    public DateTimeOffset? SetupCompletedAt { get; set; }

    /// <summary>
    /// Computes the limits on every call and caches nothing, so the result follows the current
    /// override fields and PlanRef.
    /// </summary>
    public PlanLimits GetEffectiveLimits()
        => ResolveLimits(PlanOverrides.From(this), PlanSnapshot.From(PlanRef));

    /// <summary>
    /// Returns at most two addresses: NotificationEmail when it has non-blank text, otherwise
    /// Email, plus AdminEmail. For example, a primary address with a trailing space and an admin
    /// address that differs only in letter case give a single entry, the trimmed primary.
    /// </summary>
    public List<string> GetBillingRecipientEmails()
    {
        // A NotificationEmail made only of whitespace counts as missing, so Email is used. If
        // Email is also blank, the filter below drops it.
        var primary = !string.IsNullOrWhiteSpace(NotificationEmail)
            ? NotificationEmail
            : Email;

        // Trimming happens before Distinct, so copies that differ only by surrounding spaces
        // merge. The list is empty when every source is blank.
        return new[] { primary, AdminEmail }
            .Where(e => !string.IsNullOrWhiteSpace(e))
            .Select(e => e!.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Applies the same rules as the email list to NotificationPhone or Phone, plus AdminPhone.
    /// Only exact matches after trimming merge, so the same number written in two formats stays as
    /// two entries.
    /// </summary>
    public List<string> GetBillingRecipientPhones()
    {
        var primary = !string.IsNullOrWhiteSpace(NotificationPhone)
            ? NotificationPhone
            : Phone;

        return new[] { primary, AdminPhone }
            .Where(p => !string.IsNullOrWhiteSpace(p))
            .Select(p => p!.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Being static, it works only from the given overrides and snapshot, with no School instance.
    /// It builds base limits from the plan or the fallback, then lays each override over them with
    /// ??.
    /// </summary>
    public static PlanLimits ResolveLimits(PlanOverrides overrides, PlanSnapshot? plan)
    {
        PlanLimits baseLimits;

        if (plan is not null)
        {
            // A plan count of zero means no cap. StudentCount 0 gives MaxActiveStudents
            // int.MaxValue (2147483647), while 300 stays 300. Feature flags are copied as they
            // are.
            baseLimits = new PlanLimits
            {
                MaxActiveStudents = plan.StudentCount == 0 ? int.MaxValue : plan.StudentCount,
                MaxStaff = plan.StaffCount == 0 ? int.MaxValue : plan.StaffCount,
                RecordRetentionYears = plan.RecordYears == 0 ? int.MaxValue : plan.RecordYears,
                FeeManagementEnabled = plan.FeeBillingEnabled,
                ParentPortalEnabled = plan.ParentPortalEnabled,
                CustomDomainEnabled = plan.CustomDomainEnabled,
                PayrollEnabled = plan.PayrollEnabled,
                ExpenseTrackingEnabled = plan.ExpenseTrackingEnabled,
                InventoryManagementEnabled = plan.InventoryManagementEnabled,
                AiDraftingEnabled = plan.AiDraftingEnabled,
                WhatsAppNotificationsEnabled = plan.WhatsAppNotificationsEnabled,
                AssessEnabled = plan.AssessEnabled,
            };
        }
        else
        {
            // With no plan snapshot, every base value comes from PlanDefaults.GetFallback().
            baseLimits = PlanDefaults.GetFallback();
        }

        // Only null falls through to the base value. Unlike a plan count, an override of 0 stays
        // 0. For example, base MaxStaff 20 with override 0 gives 0, and with override null gives
        // 20.
        return new PlanLimits
        {
            MaxActiveStudents = overrides.MaxActiveStudents ?? baseLimits.MaxActiveStudents,
            MaxStaff = overrides.MaxStaff ?? baseLimits.MaxStaff,
            RecordRetentionYears = overrides.RecordRetentionYears ?? baseLimits.RecordRetentionYears,
            FeeManagementEnabled = overrides.FeeManagementEnabled ?? baseLimits.FeeManagementEnabled,
            ParentPortalEnabled = overrides.ParentPortalEnabled ?? baseLimits.ParentPortalEnabled,
            CustomDomainEnabled = overrides.CustomDomainEnabled ?? baseLimits.CustomDomainEnabled,
            PayrollEnabled = overrides.PayrollEnabled ?? baseLimits.PayrollEnabled,
            ExpenseTrackingEnabled = overrides.ExpenseTrackingEnabled ?? baseLimits.ExpenseTrackingEnabled,
            InventoryManagementEnabled = overrides.InventoryManagementEnabled ?? baseLimits.InventoryManagementEnabled,
            AiDraftingEnabled = overrides.AiDraftingEnabled ?? baseLimits.AiDraftingEnabled,
            WhatsAppNotificationsEnabled = overrides.WhatsAppNotificationsEnabled ?? baseLimits.WhatsAppNotificationsEnabled,
            AssessEnabled = overrides.AssessEnabled ?? baseLimits.AssessEnabled,
        };
    }
}
