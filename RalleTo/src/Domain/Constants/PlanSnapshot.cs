/*
 * Copies a plan's limits and feature flags into an immutable record. Unlike PlanOverrides, every
 * property here is non-nullable, because a snapshot always holds concrete plan values.
 */
using RalleTo.Domain.Entities;

namespace RalleTo.Domain.Constants;

public sealed record PlanSnapshot
{
    public int StudentCount { get; init; }
    public int StaffCount { get; init; }
    public int RecordYears { get; init; }
    public bool FeeBillingEnabled { get; init; }
    public bool ParentPortalEnabled { get; init; }
    public bool CustomDomainEnabled { get; init; }
    public bool PayrollEnabled { get; init; }
    public bool ExpenseTrackingEnabled { get; init; }
    public bool InventoryManagementEnabled { get; init; }
    public bool AiDraftingEnabled { get; init; }
    public bool WhatsAppNotificationsEnabled { get; init; }
    public bool AssessEnabled { get; init; }

    /// <summary>
    /// A null plan gives a null snapshot rather than one filled with defaults, so callers can tell
    /// that no plan exists. Any other plan has every field copied one to one.
    /// </summary>
    public static PlanSnapshot? From(Plan? plan) => plan is null ? null : new PlanSnapshot
    {
        StudentCount = plan.StudentCount,
        StaffCount = plan.StaffCount,
        RecordYears = plan.RecordYears,
        FeeBillingEnabled = plan.FeeBillingEnabled,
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
