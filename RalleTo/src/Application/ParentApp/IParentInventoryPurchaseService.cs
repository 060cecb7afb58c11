using RalleTo.Application.Common;

namespace RalleTo.Application.ParentApp;

/// <summary>
/// Lets the parent buy inventory items for their child.
/// </summary>
public interface IParentInventoryPurchaseService
{
    /// <summary>Store items available to this child.</summary>
    Task<Result<IReadOnlyList<InventoryStoreVariantDto>>> GetStoreAsync(Guid parentId, Guid studentId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Prices the order server-side, then opens a Hubtel CheckOut against the school's account.
    /// </summary>
    Task<Result<InitiatePaymentDto>> InitiatePurchaseAsync(Guid parentId, Guid studentId, InitiateInventoryPurchaseRequest request, CancellationToken cancellationToken = default);

    /// <summary>Purchase order history for this child, paginated.</summary>
    Task<Result<PagedResult<ParentInventoryOrderDto>>> GetOrderHistoryAsync(Guid parentId, Guid studentId, int page, int pageSize, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks Hubtel for a pending inventory payment on demand.
    /// </summary>
    Task<Result<PaymentStatusDto>> CheckHubtelPaymentStatusAsync(Guid parentId, Guid studentId, string reference, CancellationToken cancellationToken = default);
}
