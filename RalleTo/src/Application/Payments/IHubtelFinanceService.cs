using RalleTo.Application.Common;

namespace RalleTo.Application.Payments;

/// <summary>
/// Per-school Hubtel balances, transfers and send-money.
/// </summary>
public interface IHubtelFinanceService
{
    /// <summary>Live balances for the school's Hubtel accounts.</summary>
    Task<Result<HubtelBalancesDto>> GetBalancesAsync(Guid schoolId, CancellationToken cancellationToken = default);

    /// <summary>Moves funds from the school's settlement account into its disbursement account.</summary>
    Task<Result<HubtelTransactionDto>> TransferToDisbursementAsync(Guid schoolId, TransferToDisbursementRequest request, string actor, string? actorName = null, CancellationToken cancellationToken = default);

    /// <summary>School-scoped Hubtel Mobile Money payout.</summary>
    Task<Result<HubtelTransactionDto>> SendMoneyAsync(Guid schoolId, SendMomoRequest request, string actor, string? actorName = null, Guid? payslipLineId = null, string? clientReference = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends to a bank account.
    /// </summary>
    Task<Result<HubtelTransactionDto>> SendToBankAsync(Guid schoolId, SendToBankTransferRequest request, string actor, string? actorName = null, Guid? payslipLineId = null, string? clientReference = null, CancellationToken cancellationToken = default);

    /// <summary>Everything this school has sent, paginated.</summary>
    Task<PagedResult<HubtelTransactionDto>> GetLogAsync(Guid schoolId, int page, int pageSize, CancellationToken cancellationToken = default);

    /// <summary>
    /// Re-checks this school's pending sends against Hubtel, finalizing any that have resolved.
    /// </summary>
    Task<Result<RefreshTransactionLogResult>> RefreshPendingStatusesAsync(Guid schoolId, CancellationToken cancellationToken = default);

    /// <summary>Completion hook for a send, keyed by client reference.</summary>
    Task FinalizeSendAsync(string clientReference, bool success, string? hubtelTransactionId, string? failureReason, CancellationToken cancellationToken = default);

    /// <summary>Completion hook for a transfer.</summary>
    Task FinalizeTransferAsync(string clientReference, bool success, string? failureReason, CancellationToken cancellationToken = default);

    /// <summary>Pending transactions older than <paramref name="staleAfter"/>.</summary>
    Task<List<Domain.Entities.HubtelTransaction>> GetStalePendingAsync(TimeSpan staleAfter, CancellationToken cancellationToken = default);

    /// <summary>
    /// The school's Hubtel credentials.
    /// </summary>
    Task<Result<EvvoRix.Payments.HubtelCredentials>> GetCredentialsForSchoolAsync(Guid schoolId, CancellationToken cancellationToken = default);
}
