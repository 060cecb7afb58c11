/*
 * Records one purchase of a quantity of a single inventory variant for a student, made by a
 * parent. It keeps the price taken at purchase, a status, a payment reference and provider, and an
 * expiry time. The paid and fulfilment times and the fulfilling user stay null until they are set.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class InventoryOrder : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid StudentId { get; set; }
    public Student Student { get; set; } = null!;

    public Guid ParentId { get; set; }
    public Parent Parent { get; set; } = null!;

    public Guid VariantId { get; set; }
    public InventoryItemVariant Variant { get; set; } = null!;

    public int Quantity { get; set; }
    /// <summary>
    /// The unit price is copied onto the order, so it is separate from the variant's
    /// SalePriceMinor. This class does not derive TotalMinor from this price and Quantity.
    /// </summary>
    public long UnitPriceMinorAtPurchase { get; set; }
    public long TotalMinor { get; set; }

    public InventoryOrderStatus Status { get; set; }
    public required string ReferenceNo { get; set; }
    public PaymentProvider Provider { get; set; }
    public DateTimeOffset? PaidAt { get; set; }
    public DateTimeOffset ExpiresAt { get; set; }

    public DateTimeOffset? FulfilledAt { get; set; }
    public Guid? FulfilledByUserId { get; set; }
    public SchoolUser? FulfilledByUser { get; set; }
    public Guid? DispersalRecordId { get; set; }
}
