/*
 * Describes one stocked variant of an inventory item, with its own label, optional SKU, size and
 * colour, an on-hand count, an optional reorder threshold, optional cost and sale amounts, and a
 * listing flag. IsActive starts true.
 */
namespace RalleTo.Domain.Entities;

public class InventoryItemVariant : BaseEntity
{
    public Guid ItemId { get; set; }
    public InventoryItem Item { get; set; } = null!;

    public required string Label { get; set; }
    public string? Sku { get; set; }
    public string? Size { get; set; }
    public string? Color { get; set; }

    public int QuantityOnHand { get; set; }
    public int? ReorderThreshold { get; set; }

    public long? UnitCostMinor { get; set; }
    public long? SalePriceMinor { get; set; }
    public bool IsListedForSale { get; set; }
    public bool IsActive { get; set; } = true;
}
