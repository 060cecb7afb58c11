/*
 * Lets a parent browse the inventory store for a student, start a purchase, page through past
 * orders and check a Hubtel payment by its reference. Each action forwards the parent id and the
 * route's student id to the purchase service. Failures become 400 with the service's errors.
 */
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.ParentApp;

namespace RennoRex.Controllers.ParentApp;

[Route("parentapp/{studentId:guid}/inventory")]
public class ParentInventoryStoreController(IParentInventoryPurchaseService purchases) : ParentScopedControllerBase
{
    [HttpGet("store")]
    public async Task<IActionResult> GetStore(Guid studentId, CancellationToken cancellationToken)
    {
        var result = await purchases.GetStoreAsync(CurrentParentId, studentId, cancellationToken);

        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("orders")]
    public async Task<IActionResult> InitiatePurchase(
        Guid studentId,
        InitiateInventoryPurchaseRequest request,
        CancellationToken cancellationToken)
    {
        var result = await purchases.InitiatePurchaseAsync(CurrentParentId, studentId, request, cancellationToken);

        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpGet("orders")]
    public async Task<IActionResult> GetOrderHistory(
        Guid studentId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        CancellationToken cancellationToken = default)
    {
        // page defaults to 1 and pageSize to 20. Neither is bounded in this action.
        var result = await purchases.GetOrderHistoryAsync(CurrentParentId, studentId, page, pageSize, cancellationToken);

        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("check-hubtel-status/{reference}")]
    public async Task<IActionResult> CheckHubtelStatus(Guid studentId, string reference, CancellationToken cancellationToken)
    {
        // The reference is taken from the route as a raw string and passed on together with the
        // parent and student ids.
        var result = await purchases.CheckHubtelPaymentStatusAsync(CurrentParentId, studentId, reference, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }
}
