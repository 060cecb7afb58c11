/*
 * A school's subscription payment with amount, reference number, paid time and the date its
 * subscription was extended to.
 */
namespace RalleTo.Domain.Entities;

public class SubscriptionPayment : BaseEntity
{
    public Guid SchoolId { get; set; }
    public long AmountMinor { get; set; }
    public required string ReferenceNo { get; set; }
    public DateTimeOffset? PaidAt { get; set; }
    public DateTimeOffset? ExtendedTo { get; set; }
}
