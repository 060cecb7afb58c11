using RalleTo.Application.Common;

namespace RalleTo.Application.ParentApp;

/// <summary>
/// A status check takes a Hubtel reference together with the parent and student ids, the same pair
/// used to start the payment.
/// </summary>
public interface IParentPaymentService
{
    /// <summary>
    /// Initiates a Hubtel CheckOut for one of the parent's own child's bills.
    /// </summary>
    Task<Result<InitiatePaymentDto>> InitiatePaymentAsync(Guid parentId, Guid studentId, Guid billId, decimal amount, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks Hubtel for a parent-initiated payment's status on demand.
    /// </summary>
    Task<Result<PaymentStatusDto>> CheckHubtelPaymentStatusAsync(Guid parentId, Guid studentId, string reference, CancellationToken cancellationToken = default);
}
