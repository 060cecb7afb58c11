using Calsario.Hubtel.Models;
using Calsario.Hubtel.Transactions.Models;

namespace Calsario.Hubtel.Transactions;

/// <summary>Looks up the status of Hubtel payment transactions.</summary>
public interface ITransactionClient
{
    Task<HubtelResponse<TransactionStatus>> GetStatusAsync(
        string clientReference,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Same lookup as the string overload, but takes a full TransactionStatusRequest instead of
    /// only the client reference.
    /// </summary>
    Task<HubtelResponse<TransactionStatus>> GetStatusAsync(
        TransactionStatusRequest request,
        CancellationToken cancellationToken = default);
}
