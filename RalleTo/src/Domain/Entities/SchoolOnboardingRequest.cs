/*
 * Holds a prospective school's signup from first submission to completion. It covers the school's
 * profile and admin contact, and a hashed verification code with its expiry and verified time. It
 * also carries the chosen plan and subscription settings, optional per-limit and per-feature
 * overrides, and an optional domain. The rest tracks the invoice, reminders, and the payment and
 * completion times.
 */
namespace RalleTo.Domain.Entities;

public class SchoolOnboardingRequest : BaseEntity
{
    public required string Name { get; set; }
    public required string Slug { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public required string Address { get; set; }
    public string? Motto { get; set; }

    public required string AdminEmail { get; set; }
    public string? AdminPhone { get; set; }

    /// <summary>
    /// Only a hash of the verification code is stored, never the code itself.
    /// </summary>
    public required string CodeHash { get; set; }
    public DateTimeOffset ExpiresAt { get; set; }
    public DateTimeOffset? VerifiedAt { get; set; }

    public Guid? PlanId { get; set; }
    /// <summary>
    /// Free text defaulting to Trial rather than an enum, so any string can be stored.
    /// </summary>
    public string SubscriptionStatus { get; set; } = "Trial";
    public DateTimeOffset? SubscriptionEndsAt { get; set; }

    /// <summary>
    /// Each override is nullable, so an unset override stays distinct from an explicit zero or
    /// false.
    /// </summary>
    public int? MaxActiveStudentsOverride { get; set; }
    public int? MaxStaffOverride { get; set; }
    public int? RecordRetentionYearsOverride { get; set; }
    public bool? FeeManagementEnabledOverride { get; set; }
    public bool? ParentPortalEnabledOverride { get; set; }
    public bool? CustomDomainEnabledOverride { get; set; }
    public bool? PayrollEnabledOverride { get; set; }
    public bool? ExpenseTrackingEnabledOverride { get; set; }
    public bool? InventoryManagementEnabledOverride { get; set; }

    public string? Domain { get; set; }

    public string? InvoiceProvider { get; set; }
    public string? InvoiceReference { get; set; }
    public string? InvoiceRequestCode { get; set; }
    public string? InvoicePaymentUrl { get; set; }
    public string? InvoicePdfUrl { get; set; }
    /// <summary>
    /// Whole minor currency units held in a long, like the other amounts in this model.
    /// </summary>
    public long? InvoiceAmountMinor { get; set; }
    public DateTimeOffset? InvoiceDueAt { get; set; }
    public DateTimeOffset? LastReminderSentAt { get; set; }
    /// <summary>
    /// Starts at zero for a new request.
    /// </summary>
    public int ReminderCount { get; set; }
    public DateTimeOffset? PaidAt { get; set; }
    public DateTimeOffset? CompletedAt { get; set; }
}
