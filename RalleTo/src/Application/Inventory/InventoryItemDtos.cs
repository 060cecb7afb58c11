/*
 * Read models and requests for the inventory catalogue, which has three levels: categories, items
 * within a category, and item variants that hold stock and prices. Read models return the category
 * name with each item and nest the item's variants. Requests keep the levels separate and give the
 * item's category by id. Money amounts are decimals in major units. Names in requests are
 * nullable, so a missing value reaches whatever validates it as null.
 */
namespace RalleTo.Application.Inventory;

public record InventoryCategoryDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

public record InventoryCategorySelectDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
}

public record CreateInventoryCategoryRequest
{
    public string? Name { get; init; }
    public string? Description { get; init; }
}

public record UpdateInventoryCategoryRequest
{
    public string? Name { get; init; }
    public string? Description { get; init; }
}

public record InventoryItemQuery
{
    public int Page { get; init; } = 1;
    public int PageSize { get; init; } = 20;
    public Guid? CategoryId { get; init; }
    public bool? IsActive { get; init; }
    public string? Search { get; init; }
}

public record InventoryItemDto
{
    public Guid Id { get; init; }
    public Guid CategoryId { get; init; }
    public string CategoryName { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
    public string UnitOfMeasure { get; init; } = string.Empty;
    public bool IsActive { get; init; }
    public List<InventoryItemVariantDto> Variants { get; init; } = [];
    public DateTimeOffset CreatedAt { get; init; }
}

public record InventoryItemVariantDto
{
    public Guid Id { get; init; }
    public Guid ItemId { get; init; }
    public string Label { get; init; } = string.Empty;
    public string? Sku { get; init; }
    public string? Size { get; init; }
    public string? Color { get; init; }
    public int QuantityOnHand { get; init; }
    public int? ReorderThreshold { get; init; }
    public decimal? UnitCostMajor { get; init; }
    /// <summary>
    /// IsLowStock is sent already decided, so a client does not compare QuantityOnHand with
    /// ReorderThreshold itself. The threshold may be null.
    /// </summary>
    public bool IsLowStock { get; init; }
    public decimal? SalePriceMajor { get; init; }
    /// <summary>
    /// The sale price and the listing status appear on the read model, but neither variant request
    /// sets them.
    /// </summary>
    public bool IsListedForSale { get; init; }
    public bool IsActive { get; init; }
}

public record CreateInventoryItemRequest
{
    public Guid CategoryId { get; init; }
    public string? Name { get; init; }
    public string? Description { get; init; }
    public string? UnitOfMeasure { get; init; }
    /// <summary>
    /// A new item is active unless the caller sends false.
    /// </summary>
    public bool IsActive { get; init; } = true;
}

public record UpdateInventoryItemRequest
{
    public Guid CategoryId { get; init; }
    public string? Name { get; init; }
    public string? Description { get; init; }
    public string? UnitOfMeasure { get; init; }
    public bool IsActive { get; init; } = true;
}

public record CreateInventoryItemVariantRequest
{
    public string? Label { get; init; }
    public string? Sku { get; init; }
    public string? Size { get; init; }
    public string? Color { get; init; }
    public int QuantityOnHand { get; init; }
    public int? ReorderThreshold { get; init; }
    public decimal? UnitCostMajor { get; init; }
    public bool IsActive { get; init; } = true;
}

public record UpdateInventoryItemVariantRequest
{
    public string? Label { get; init; }
    public string? Sku { get; init; }
    public string? Size { get; init; }
    public string? Color { get; init; }
    /// <summary>
    /// Unlike the create request, the update request has no QuantityOnHand, so editing a variant's
    /// details cannot set its stock count.
    /// </summary>
    public int? ReorderThreshold { get; init; }
    public decimal? UnitCostMajor { get; init; }
    public bool IsActive { get; init; } = true;
}
