/*
 * Copies a school's nullable override columns into an immutable record. A null property passes
 * through unchanged, so it still means the school sets no value of its own for that limit or
 * feature. The record holds only the overrides and does not combine them with the plan's own
 * values.
 */
using RalleTo.Domain.Entities;

namespace RalleTo.Domain.Constants;

/// <summary>
/// Per-school overrides on a school's subscription plan.
/// Each property mirrors a <c>School.*Override</c> nullable column.
/// </summary>
public sealed record PlanOverrides
{
    /// <summary>
    /// The limits are nullable integers, so zero is a real override value and stays distinct from
    /// null, which means no override.
    /// </summary>
    public int? MaxActiveStudents { get; init; }
    public int? MaxStaff { get; init; }
    public int? RecordRetentionYears { get; init; }
    /// <summary>
    /// The matching flag on PlanSnapshot is named FeeBillingEnabled, so any code that pairs the two
    /// records has to map these names itself.
    /// </summary>
    public bool? FeeManagementEnabled { get; init; }
    public bool? ParentPortalEnabled { get; init; }
    public bool? CustomDomainEnabled { get; init; }
    public bool? PayrollEnabled { get; init; }
    public bool? ExpenseTrackingEnabled { get; init; }
    public bool? InventoryManagementEnabled { get; init; }
    public bool? AiDraftingEnabled { get; init; }
    public bool? WhatsAppNotificationsEnabled { get; init; }
    public bool? AssessEnabled { get; init; }

    /// <summary>
    /// Reads each override directly from the school, so a null school throws NullReferenceException
    /// before any record is built.
    /// </summary>
    public static PlanOverrides From(School school) => new()
    {
        MaxActiveStudents = school.MaxActiveStudentsOverride,
        MaxStaff = school.MaxStaffOverride,
        RecordRetentionYears = school.RecordRetentionYearsOverride,
        FeeManagementEnabled = school.FeeManagementEnabledOverride,
        ParentPortalEnabled = school.ParentPortalEnabledOverride,
        CustomDomainEnabled = school.CustomDomainEnabledOverride,
        PayrollEnabled = school.PayrollEnabledOverride,
        ExpenseTrackingEnabled = school.ExpenseTrackingEnabledOverride,
        InventoryManagementEnabled = school.InventoryManagementEnabledOverride,
        AiDraftingEnabled = school.AiDraftingEnabledOverride,
        WhatsAppNotificationsEnabled = school.WhatsAppNotificationsEnabledOverride,
        AssessEnabled = school.AssessEnabledOverride,
    };
}
