/*
 * Holds one school's details as an immutable record with init-only properties, so values are set
 * in an object initializer and changed copies come from a with-expression. Two instances compare
 * equal when every property matches. Many settings come in pairs: a plain value beside a nullable
 * property of the same name ending in Override.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Platform;

public record PlatformSchoolDetailDto
{
    public Guid Id { get; init; }
    /// <summary>
    /// Non-nullable strings start as empty rather than null, so Name, Slug and PlanCode can be read
    /// without a null check unless an initializer assigns null explicitly.
    /// </summary>
    public string Name { get; init; } = string.Empty;
    public string Slug { get; init; } = string.Empty;
    public bool IsActive { get; init; }
    public bool IsPurged { get; init; }
    /// <summary>
    /// PlanId may be null while PlanCode still holds a string, empty by default.
    /// </summary>
    public Guid? PlanId { get; init; }
    public string PlanCode { get; init; } = string.Empty;
    public SubscriptionStatus SubscriptionStatus { get; init; }
    public DateTimeOffset? SubscriptionEndsAt { get; init; }
    public string? Email { get; init; }
    public string? Phone { get; init; }
    public string? NotificationEmail { get; init; }
    public string? NotificationPhone { get; init; }
    public string? AdminEmail { get; init; }
    public string? AdminPhone { get; init; }
    public int ActiveStudentCount { get; init; }
    public int StaffCount { get; init; }
    public int MaxActiveStudents { get; init; }
    public int MaxStaff { get; init; }
    public int RecordRetentionYears { get; init; }
    public bool FeeManagementEnabled { get; init; }
    public bool ParentPortalEnabled { get; init; }
    /// <summary>
    /// Override values are nullable, so null stays distinct from 0 or false; a null
    /// MaxStaffOverride is a different state from a MaxStaffOverride of 0.
    /// </summary>
    public int? MaxActiveStudentsOverride { get; init; }
    public int? MaxStaffOverride { get; init; }
    public int? RecordRetentionYearsOverride { get; init; }
    public bool? FeeManagementEnabledOverride { get; init; }
    public bool? ParentPortalEnabledOverride { get; init; }
    public bool CustomDomainEnabled { get; init; }
    public bool? CustomDomainEnabledOverride { get; init; }
    public bool PayrollEnabled { get; init; }
    public bool? PayrollEnabledOverride { get; init; }
    public bool ExpenseTrackingEnabled { get; init; }
    public bool? ExpenseTrackingEnabledOverride { get; init; }
    public bool InventoryManagementEnabled { get; init; }
    public bool? InventoryManagementEnabledOverride { get; init; }
    public bool AiDraftingEnabled { get; init; }
    public bool? AiDraftingEnabledOverride { get; init; }
    public bool WhatsAppNotificationsEnabled { get; init; }
    public bool AssessEnabled { get; init; }
    public bool? WhatsAppNotificationsEnabledOverride { get; init; }
    public bool? AssessEnabledOverride { get; init; }
    public string? Domain { get; init; }
    public string? ParentDomain { get; init; }
    public bool ManageSubscriptionManually { get; init; }
    /// <summary>
    /// Being nullable, a null price override is kept apart from an explicit price of zero.
    /// </summary>
    public decimal? SubscriptionPriceOverrideMajor { get; init; }
}
