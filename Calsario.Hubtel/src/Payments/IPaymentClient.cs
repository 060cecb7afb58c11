using Calsario.Hubtel.Models;
using Calsario.Hubtel.Payments.Models;

namespace Calsario.Hubtel.Payments;

/// <summary>Starts Hubtel hosted checkouts.</summary>
public interface IPaymentClient
{
    /// <summary>
    /// Starts one hosted checkout and returns the response envelope around the Payment.
    /// </summary>
    Task<HubtelResponse<Payment>> InitiateAsync(
        CreatePaymentRequest request,
        CancellationToken cancellationToken = default);
}
