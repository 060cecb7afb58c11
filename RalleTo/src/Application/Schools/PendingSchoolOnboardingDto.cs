/*
 * Read-only snapshot of a school onboarding entry: admin contact, plan and subscription status,
 * invoice details, reminder count, and expiry and creation times. Non-nullable string fields
 * default to empty rather than null.
 */
namespace RalleTo.Application.Schools;

public record PendingSchoolOnboardingDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Slug { get; init; } = string.Empty;
    public string AdminEmail { get; init; } = string.Empty;
    public string AdminPhone { get; init; } = string.Empty;
    public string PlanCode { get; init; } = string.Empty;
    public string SubscriptionStatus { get; init; } = string.Empty;
    public string InvoiceProvider { get; init; } = string.Empty;
    /// <summary>
    /// Nullable, like the payment URL and due date, so missing invoice data stays distinct from
    /// zero.
    /// </summary>
    public long? InvoiceAmountMinor { get; init; }
    public string? InvoicePaymentUrl { get; init; }
    public DateTimeOffset? InvoiceDueAt { get; init; }
    public int ReminderCount { get; init; }
    public DateTimeOffset ExpiresAt { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}
