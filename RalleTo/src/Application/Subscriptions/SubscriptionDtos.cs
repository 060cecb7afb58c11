/*
 * Defines two records: a plan's student usage against its active-student limit, and the payment
 * URL and reference returned for a subscription payment.
 */
namespace RalleTo.Application.Subscriptions;

public record PlanUsageDto
{
    public string Plan { get; init; } = string.Empty;
    public int StudentsOnRoll { get; init; }
    public int MaxActiveStudents { get; init; }
    public int OverBy { get; init; }
}

public record InitiateSubscriptionPaymentDto
{
    public string PaymentUrl { get; init; } = string.Empty;
    public string Reference { get; init; } = string.Empty;
}
