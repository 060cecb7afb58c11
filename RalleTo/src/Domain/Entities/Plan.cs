/*
 * Defines a subscription plan: a code, a name, a price, an active flag, numeric limits for
 * students, staff, record years and SMS credit, and an on/off flag for each feature. The two JSON
 * strings hold the feature lists as text.
 */
namespace RalleTo.Domain.Entities;

public class Plan : BaseEntity
{
    public string Code { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public decimal AmountMajor { get; set; }

    public bool IsActive { get; set; } = true;

    /// <summary>
    /// School.ResolveLimits reads a zero in StudentCount, StaffCount or RecordYears as no limit and
    /// turns it into int.MaxValue.
    /// </summary>
    public int StudentCount { get; set; }
    public int StaffCount { get; set; }
    public int RecordYears { get; set; }
    public bool ParentPortalEnabled { get; set; }
    public bool CustomDomainEnabled { get; set; }
    public int SmsCredit { get; set; }
    public bool FeeBillingEnabled { get; set; }
    public bool PayrollEnabled { get; set; }
    public bool ExpenseTrackingEnabled { get; set; }
    public bool InventoryManagementEnabled { get; set; }
    public bool AiDraftingEnabled { get; set; }
    public bool WhatsAppNotificationsEnabled { get; set; }
    public bool AssessEnabled { get; set; }

    public string? AvailableFeaturesJson { get; set; }
    public string? NotAvailableFeaturesJson { get; set; }
}
