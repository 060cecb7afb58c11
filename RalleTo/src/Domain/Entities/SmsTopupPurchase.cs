namespace RalleTo.Domain.Entities;

// Reference + amount are snapshotted here rather than re-derived later, so a
// rate change between submit and confirmation can't change what's owed.
public class SmsTopupPurchase : BaseEntity
{
    /// <summary>
    /// Quantity of SMS units bought; AmountMinor is the price fixed at submit time.
    /// </summary>
    public Guid SchoolId { get; set; }
    public int Quantity { get; set; }
    public long AmountMinor { get; set; }
    public required string ReferenceNo { get; set; }
    /// <summary>
    /// Null until payment is confirmed.
    /// </summary>
    public DateTimeOffset? PaidAt { get; set; }
}
