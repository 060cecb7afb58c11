namespace Calsario.Hubtel.Transfers;

using Calsario.Hubtel.Transfers.Models;

/// <summary>Sends money to wallets and banks and moves funds between Hubtel balances.</summary>
public interface ITransferClient
{
    Task<SendMoneyResult> SendMoneyAsync(SendMoneyRequest request, CancellationToken cancellationToken = default);

    Task<SendMoneyResult> SendToBankAsync(SendToBankRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Status and balance lookups return nullable values, so callers must handle null as "no
    /// status" or "no balance" rather than as zero.
    /// </summary>
    Task<TransferStatus?> GetSendStatusAsync(string clientReference, CancellationToken cancellationToken = default);

    Task<decimal?> GetCollectionBalanceAsync(CancellationToken cancellationToken = default);

    Task<decimal?> GetDisbursementBalanceAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Its outcome is checked later through GetBalanceTransferStatusAsync, by client reference.
    /// </summary>
    Task<TransferResult> TransferToDisbursementAsync(BalanceTransferRequest request, CancellationToken cancellationToken = default);

    Task<BalanceTransferStatus?> GetBalanceTransferStatusAsync(string clientReference, CancellationToken cancellationToken = default);
}
