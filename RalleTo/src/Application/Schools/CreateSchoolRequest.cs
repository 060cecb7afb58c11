/*
 * Carries the input for creating a school as an immutable record with init-only properties:
 * identity and contact details, the admin contact, the chosen plan and subscription state, and
 * optional overrides of limits and feature flags.
 */
namespace RalleTo.Application.Schools;

public record CreateSchoolRequest
{
    /// <summary>
    /// These non-nullable strings default to empty rather than null, so a value that is never set
    /// arrives as "".
    /// </summary>
    public string Name { get; init; } = string.Empty;
    public string Slug { get; init; } = string.Empty;
    public string? Email { get; init; }
    public string? Phone { get; init; }
    public string Address { get; init; } = string.Empty;
    public string? Motto { get; init; }
    public string AdminEmail { get; init; } = string.Empty;
    /// <summary>
    /// Unlike the other nullable strings, this one starts as "" and is null only when set to null.
    /// </summary>
    public string? AdminPhone { get; init; } = string.Empty;
    public Guid PlanId { get; init; }
    public RalleTo.Domain.Enums.SubscriptionStatus SubscriptionStatus { get; init; }
    public DateTimeOffset? SubscriptionEndsAt { get; init; }
    public bool SkipInvoice { get; init; }
    /// <summary>
    /// Each nullable override keeps null apart from any given value, so an omitted field differs
    /// from 0 or false.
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
    public string? Domain { get; init; }
    public decimal? CustomSubscriptionAmountMajor { get; init; }
}
