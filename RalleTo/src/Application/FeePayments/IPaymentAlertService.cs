/*
 * Contract for sending an alert about one received fee payment.
 */
namespace RalleTo.Application.FeePayments;

public interface IPaymentAlertService
{
    Task SendPaymentReceivedAlertAsync(Guid schoolId, Guid feePaymentId, CancellationToken cancellationToken = default);
}
