/*
 * Records a fee payment started against a student bill, with its amount, reference and provider.
 * ConsumedAt stays null until the payment is marked as used.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class PendingFeePayment : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid StudentBillId { get; set; }
    public long AmountMinor { get; set; }
    public required string ReferenceNo { get; set; }
    public PaymentProvider Provider { get; set; }

    public DateTimeOffset? ConsumedAt { get; set; }
}
