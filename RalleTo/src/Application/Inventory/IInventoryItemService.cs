/*
 * Contract for a school's inventory items and their variants. Items hold variants, so every
 * variant call names both the parent item id and the variant id. Stock corrections are separate
 * from ordinary variant edits: each adjustment belongs to one variant, carries an optional
 * performing user id, and is listed per variant with its own query type.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Inventory;

public interface IInventoryItemService
{
    Task<Result<InventoryItemDto>> CreateAsync(Guid schoolId, CreateInventoryItemRequest request, CancellationToken cancellationToken = default);
    Task<PagedResult<InventoryItemDto>> GetAllAsync(Guid schoolId, InventoryItemQuery query, CancellationToken cancellationToken = default);
    Task<Result<InventoryItemDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);
    Task<Result<InventoryItemDto>> UpdateAsync(Guid schoolId, Guid id, UpdateInventoryItemRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Deletes the item itself; variants are deleted one at a time through DeleteVariantAsync.
    /// </summary>
    Task<Result> DeleteAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// A new variant is created under the parent item given by itemId.
    /// </summary>
    Task<Result<InventoryItemVariantDto>> CreateVariantAsync(Guid schoolId, Guid itemId, CreateInventoryItemVariantRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Addressed by both itemId and variantId, as are the other variant calls.
    /// </summary>
    Task<Result<InventoryItemVariantDto>> UpdateVariantAsync(Guid schoolId, Guid itemId, Guid variantId, UpdateInventoryItemVariantRequest request, CancellationToken cancellationToken = default);
    Task<Result> DeleteVariantAsync(Guid schoolId, Guid itemId, Guid variantId, CancellationToken cancellationToken = default);

    /// <summary>Selling attributes only — distinct from inventory editing.</summary>
    Task<Result<InventoryItemVariantDto>> UpdateVariantListingAsync(Guid schoolId, Guid itemId, Guid variantId, UpdateInventoryVariantListingRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns only a count across the school, not the low-stock items themselves.
    /// </summary>
    Task<int> GetLowStockCountAsync(Guid schoolId, CancellationToken cancellationToken = default);

    /// <summary>Manually correct a variant's stock.</summary>
    Task<Result<InventoryStockAdjustmentDto>> CreateStockAdjustmentAsync(
        Guid schoolId, Guid itemId, Guid variantId, Guid? performedByUserId,
        CreateInventoryStockAdjustmentRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Pages through the stock adjustments of one variant, addressed by item id and variant id.
    /// </summary>
    Task<PagedResult<InventoryStockAdjustmentDto>> GetStockAdjustmentsAsync(
        Guid schoolId, Guid itemId, Guid variantId, InventoryStockAdjustmentQuery query,
        CancellationToken cancellationToken = default);
}
