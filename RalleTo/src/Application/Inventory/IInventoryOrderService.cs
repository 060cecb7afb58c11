/*
 * Contract for a school's inventory orders: paged listing, fulfilment and cancellation.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Inventory;

public interface IInventoryOrderService
{
    Task<PagedResult<InventoryOrderDto>> GetOrdersAsync(Guid schoolId, InventoryOrderQuery query, CancellationToken cancellationToken = default);
    /// <summary>
    /// Fulfilment records an optional user id and returns the order DTO; cancellation records none
    /// and returns a bare Result.
    /// </summary>
    Task<Result<InventoryOrderDto>> FulfillAsync(Guid schoolId, Guid orderId, Guid? fulfilledByUserId, CancellationToken cancellationToken = default);
    Task<Result> CancelAsync(Guid schoolId, Guid orderId, CancellationToken cancellationToken = default);
}
