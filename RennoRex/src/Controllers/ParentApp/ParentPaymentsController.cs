/*
 * Starts payment of a student's bill and checks the status of a Hubtel payment for the signed-in
 * parent. Both actions give the parent id to the payment service and turn failures into 400.
 */
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.ParentApp;

namespace RennoRex.Controllers.ParentApp;

[Route("parentapp/{studentId:guid}/bills/{billId:guid}")]
public class ParentPaymentsController(IParentPaymentService payments) : ParentScopedControllerBase
{
    [HttpPost("initiate-payment")]
    public async Task<IActionResult> InitiatePayment(
        Guid studentId,
        Guid billId,
        InitiatePaymentRequest request,
        CancellationToken cancellationToken)
    {
        // Only Amount is read from the body. The parent, student and bill ids come from the claims
        // and the route.
        var result = await payments.InitiatePaymentAsync(CurrentParentId, studentId, billId, request.Amount, cancellationToken);

        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>
    /// The leading slash makes this route absolute, so it drops the controller's bills/{billId}
    /// prefix. For example, POST /parentapp/{studentId}/payments/check-hubtel-status/ABC123 reaches
    /// this action with no bill id.
    /// </summary>
    [HttpPost("/parentapp/{studentId:guid}/payments/check-hubtel-status/{reference}")]
    public async Task<IActionResult> CheckHubtelStatus(Guid studentId, string reference, CancellationToken cancellationToken)
    {
        var result = await payments.CheckHubtelPaymentStatusAsync(CurrentParentId, studentId, reference, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }
}
