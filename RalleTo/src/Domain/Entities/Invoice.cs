/*
 * Represents a billed amount with a type, a currency (GHS unless set), a reference, a payment link
 * and a due date. It can be tied to a school, or through the nullable Assess fields to an
 * organization's plan, an AI or SMS credit pack, or a seat pack. Each reminder count pairs with a
 * last-sent time. PaidAt stays null until a payment is stored.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class Invoice : BaseEntity
{
    public Guid? SchoolId { get; set; }
    public School? School { get; set; }
    public Guid? AssessOrganizationId { get; set; }
    public Guid? AssessPlanId { get; set; }
    public string? AssessCycle { get; set; }
    public Guid? AssessAiPackId { get; set; }
    public int? AssessAiCredits { get; set; }
    public int? AssessSmsCredits { get; set; }
    public Guid? AssessSeatPackId { get; set; }
    public int? AssessSeatPackSeats { get; set; }
    public int? AssessSeatPackMonths { get; set; }
    public Guid? OnboardingRequestId { get; set; }
    public InvoiceType Type { get; set; }
    public long Amount { get; set; }
    public string Currency { get; set; } = "GHS";
    public string Reference { get; set; } = string.Empty;
    public string PaymentUrl { get; set; } = string.Empty;
    public string? PdfUrl { get; set; }
    public string? RequestCode { get; set; }
    public DateTimeOffset DueAt { get; set; }
    public string Provider { get; set; } = string.Empty;
    public string? ProviderPayload { get; set; }
    public DateTimeOffset? PaidAt { get; set; }
    public DateTimeOffset? LastReminderSentAt { get; set; }
    public int ReminderCount { get; set; }
    public DateTimeOffset? LastCancelReminderSentAt { get; set; }
    public int CancelReminderCount { get; set; }
    public DateTimeOffset? EndedNoticeSentAt { get; set; }
}
