using System.Threading;
using System.Threading.Tasks;

namespace EvvoRix.Payments;

/// <summary>
/// Inbound Hubtel collection: starting a checkout and checking a transaction's status.
/// </summary>
public interface IHubtelPaymentService
{
    /// <summary>
    /// Credentials are passed per call rather than held by the service.
    /// </summary>
    Task<PaymentInitializeResult> InitiateCheckoutAsync(HubtelCredentials credentials, HubtelCheckoutRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// The client reference is the one given when the checkout was started.
    /// </summary>
    Task<HubtelStatusCheckData> CheckTransactionStatusAsync(HubtelCredentials credentials, string clientReference, CancellationToken cancellationToken = default);
}
