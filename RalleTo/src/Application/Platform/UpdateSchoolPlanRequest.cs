/*
 * Request records for platform-level changes to a school: plan choice with per-field limit and
 * feature overrides, active status, subscription terms, and two domain values. Each is a record
 * with init-only properties, so values are fixed once the object is constructed.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Platform;

public record UpdateSchoolPlanRequest
{
    public Guid PlanId { get; init; }
    /// <summary>
    /// Nullable, so a request can carry no value for this field, which is distinct from zero or
    /// false.
    /// </summary>
    public int? MaxActiveStudentsOverride { get; init; }
    public int? MaxStaffOverride { get; init; }
    public int? RecordRetentionYearsOverride { get; init; }
    public bool? FeeManagementEnabledOverride { get; init; }
    public bool? ParentPortalEnabledOverride { get; init; }
    public bool? CustomDomainEnabledOverride { get; init; }
    public bool? PayrollEnabledOverride { get; init; }
    public bool? ExpenseTrackingEnabledOverride { get; init; }
    public bool? InventoryManagementEnabledOverride { get; init; }
    public bool? AiDraftingEnabledOverride { get; init; }
    public bool? WhatsAppNotificationsEnabledOverride { get; init; }
    public bool? AssessEnabledOverride { get; init; }
}

public record UpdateSchoolStatusRequest
{
    public bool IsActive { get; init; }
}

public record UpdateSchoolSubscriptionRequest
{
    public SubscriptionStatus SubscriptionStatus { get; init; }
    public DateTimeOffset? SubscriptionEndsAt { get; init; }
    public bool ManageSubscriptionManually { get; init; }
    public decimal? SubscriptionPriceOverrideMajor { get; init; }
}

public record SetSchoolDomainRequest
{
    /// <summary>
    /// The required modifier forces callers to set Domain when creating the object, but nothing
    /// here checks its format.
    /// </summary>
    public required string Domain { get; init; }
}

public record SetSchoolParentDomainRequest
{
    public required string Domain { get; init; }
}
