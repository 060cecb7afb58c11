namespace RalleTo.Domain.Entities;

/// <summary>One row of a service-scoped discount's applies-to list — none on an order-scoped one.</summary>
public class AssessBookingDiscountOffer : BaseEntity
{
    /// <summary>
    /// Links one discount to one offer; one row per pair.
    /// </summary>
    public Guid DiscountId { get; set; }
    public AssessBookingDiscount Discount { get; set; } = default!;
    public Guid OfferId { get; set; }
}
