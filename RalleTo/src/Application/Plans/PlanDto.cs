/*
 * Carries one plan's identity, price, usage limits, feature switches and display feature lists as
 * a single immutable value.
 */
using RalleTo.Domain;

namespace RalleTo.Application.Plans;

/// <summary>
/// Record equality compares the two string arrays by reference, so copies with identical feature
/// lists in separate arrays are not equal.
/// </summary>
public record PlanDto(
    Guid Id,
    string Code,
    string Name,
    decimal AmountMajor,
    bool IsActive,
    // Limits
    int StudentCount,
    int StaffCount,
    int RecordYears,
    // Features
    bool ParentPortalEnabled,
    bool CustomDomainEnabled,
    int SmsCredit,
    bool FeeBillingEnabled,
    bool PayrollEnabled,
    bool ExpenseTrackingEnabled,
    bool InventoryManagementEnabled,
    bool AiDraftingEnabled,
    bool WhatsAppNotificationsEnabled,
    bool AssessEnabled,
    string[] AvailableFeatures,
    string[] NotAvailableFeatures,   // marketing: explicit "not included" list
    DateTimeOffset CreatedAt,
    DateTimeOffset? UpdatedAt
);
