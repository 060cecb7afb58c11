/*
 * Logs one signed change to a variant's stock count within a school, with a reason, optional notes
 * and an optional user. OccurredAt defaults to the UTC time the object is created.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class InventoryStockAdjustment : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid VariantId { get; set; }
    public InventoryItemVariant Variant { get; set; } = null!;

    public int QuantityDelta { get; set; }
    public InventoryAdjustmentReason Reason { get; set; }
    public string? Notes { get; set; }
    public DateTimeOffset OccurredAt { get; set; } = DateTimeOffset.UtcNow;
    public Guid? PerformedByUserId { get; set; }
    public SchoolUser? PerformedByUser { get; set; }
}
