using System.Threading;
using System.Threading.Tasks;

namespace EvvoRix.Payments;

/// <summary>
/// Outbound Hubtel disbursements (Send Money and Send to Bank), balance queries and balance transfers.
/// This is a separate service from IHubtelPaymentService, which handles inbound collection.
/// </summary>
public interface IHubtelDisbursementService
{
    /// <summary>
    /// Each call carries its own credentials, so one service instance can act for different
    /// merchant accounts.
    /// </summary>
    Task<HubtelDisbursementResult> SendMoneyAsync(HubtelCredentials credentials, HubtelSendMoneyRequest request, CancellationToken cancellationToken = default);
    Task<HubtelDisbursementResult> SendToBankAsync(HubtelCredentials credentials, HubtelSendToBankRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Status is looked up by the client reference the caller chose when it sent the money, not by
    /// the provider's own id.
    /// </summary>
    Task<HubtelTransactionStatusData> CheckTransactionStatusAsync(HubtelCredentials credentials, string clientReference, CancellationToken cancellationToken = default);
    /// <summary>
    /// Collection and disbursement balances are separate wallets. Payouts draw only from the
    /// disbursement wallet, which TransferToDisbursementAsync fills.
    /// </summary>
    Task<HubtelBalanceQueryResult> GetCollectionBalanceAsync(HubtelCredentials credentials, CancellationToken cancellationToken = default);
    Task<HubtelBalanceQueryResult> GetDisbursementBalanceAsync(HubtelCredentials credentials, CancellationToken cancellationToken = default);
    Task<HubtelDisbursementResult> TransferToDisbursementAsync(HubtelCredentials credentials, HubtelBalanceTransferRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Transfers between wallets have their own status check, apart from payout transactions.
    /// </summary>
    Task<HubtelTransferStatusData> CheckTransferStatusAsync(HubtelCredentials credentials, string clientReference, CancellationToken cancellationToken = default);
}
