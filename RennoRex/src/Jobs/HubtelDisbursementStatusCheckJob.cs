/*
 * Polls Hubtel for the outcome of stale pending transactions and finalizes them through the
 * finance service. RunAsync fetches the stale list and loads each transaction's school
 * credentials. It then asks Hubtel with the transfer-status call for balance transfers or the
 * transaction-status call for every other kind, and finalizes on a clear success or failure
 * answer. Anything unresolved falls through to an age check against a cutoff fixed once per run.
 * An error on one transaction is logged and the loop moves on, and a healthy run is recorded at
 * the end either way.
 */
using RalleTo.Application.Common;
using RalleTo.Application.Payments;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Payments;

namespace RennoRex.Jobs;

/// <summary>
/// Hangfire recurring job. Finds Hubtel transactions that have stayed pending too long, because
/// their callback never arrived, and checks their status with Hubtel directly. Transactions that
/// get no answer within two days are failed.
/// </summary>
public class HubtelDisbursementStatusCheckJob
{
    /// <summary>
    /// Passed to GetStalePendingAsync as the age a pending transaction must reach before this job
    /// looks at it.
    /// </summary>
    private static readonly TimeSpan StaleAfter = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Measured from CreatedAt; past this age an unresolved transaction is finalized as failed
    /// instead of being left pending.
    /// </summary>
    private static readonly TimeSpan GiveUpAfter = TimeSpan.FromHours(48);

    private readonly IApplicationDbContext _db;
    private readonly IHubtelFinanceService _finance;
    private readonly IHubtelDisbursementService _hubtel;
    private readonly ILogger<HubtelDisbursementStatusCheckJob> _logger;

    public HubtelDisbursementStatusCheckJob(
        IApplicationDbContext db,
        IHubtelFinanceService finance,
        IHubtelDisbursementService hubtel,
        ILogger<HubtelDisbursementStatusCheckJob> logger)
    {
        _db = db;
        _finance = finance;
        _hubtel = hubtel;
        _logger = logger;
    }

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        var staleTransactions = await _finance.GetStalePendingAsync(StaleAfter, cancellationToken);
        // An empty list still records a healthy run, so the health record shows the job ran even
        // when there was nothing to check.
        if (staleTransactions.Count == 0)
        {
            await WorkerHealthRecorder.RecordAsync(_db, nameof(HubtelDisbursementStatusCheckJob), true, null, cancellationToken);
            return;
        }

        // Computed once so every transaction in this run is judged against the same instant: one
        // created 50 hours ago falls on or before the cutoff and is failed, while one created 47
        // hours ago is left pending.
        var giveUpCutoff = DateTimeOffset.UtcNow - GiveUpAfter;

        foreach (var txn in staleTransactions)
        {
            try
            {
                // With no Hubtel credentials for the school, its status cannot be asked.
                var credentials = await GetCredentialsAsync(txn.SchoolId, cancellationToken);
                // Balance transfers and other kinds use different Hubtel status calls, and each
                // branch answers through its matching finalize method.
                if (credentials is not null && txn.Kind == HubtelTransactionKind.BalanceTransfer)
                {
                    var status = await _hubtel.CheckTransferStatusAsync(credentials, txn.ClientReference, cancellationToken);
                    // A null status, or any answer other than success or failed (case ignored),
                    // falls through to the age check below.
                    if (string.Equals(status?.Status, "success", StringComparison.OrdinalIgnoreCase))
                    {
                        await _finance.FinalizeTransferAsync(txn.ClientReference, true, null, cancellationToken);
                        continue;
                    }
                    else if (string.Equals(status?.Status, "failed", StringComparison.OrdinalIgnoreCase))
                    {
                        await _finance.FinalizeTransferAsync(txn.ClientReference, false, status.FailureReason, cancellationToken);
                        continue;
                    }
                }
                else if (credentials is not null)
                {
                    var status = await _hubtel.CheckTransactionStatusAsync(credentials, txn.ClientReference, cancellationToken);
                    // Here Success or Paid counts as success and Failed or Failure as failure; any
                    // other value, including null, falls through to the age check.
                    if (IsSuccessStatus(status?.TransactionStatus))
                    {
                        await _finance.FinalizeSendAsync(txn.ClientReference, true, status!.TransactionId, null, cancellationToken);
                        continue;
                    }
                    else if (IsFailureStatus(status?.TransactionStatus))
                    {
                        await _finance.FinalizeSendAsync(txn.ClientReference, false, status!.TransactionId, status.TransactionStatus, cancellationToken);
                        continue;
                    }
                }

                // Still pending with Hubtel: leave it for the next run. No answer from Hubtel after
                // two days: fail the transaction.
                if (txn.CreatedAt <= giveUpCutoff)
                {
                    // Reached when credentials are missing or Hubtel gave no final answer; with no
                    // Hubtel answer the send branch has no transaction id to pass, so null goes in
                    // its place.
                    if (txn.Kind == HubtelTransactionKind.BalanceTransfer)
                    {
                        await _finance.FinalizeTransferAsync(txn.ClientReference, false, "No confirmation received from Hubtel.", cancellationToken);
                    }
                    else
                    {
                        await _finance.FinalizeSendAsync(txn.ClientReference, false, null, "No confirmation received from Hubtel.", cancellationToken);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catching per transaction keeps one failing reference from stopping the rest of
                // the batch.
                _logger.LogError(ex, "HubtelDisbursementStatusCheckJob failed checking reference {Reference} for school {SchoolId}",
                    txn.ClientReference, txn.SchoolId);
            }
        }

        // Recorded as healthy even when some transactions hit the catch above, since those errors
        // are only logged.
        await WorkerHealthRecorder.RecordAsync(_db, nameof(HubtelDisbursementStatusCheckJob), true, null, cancellationToken);
    }

    private static bool IsSuccessStatus(string? status) =>
        status != null && (status.Equals("Success", StringComparison.OrdinalIgnoreCase) || status.Equals("Paid", StringComparison.OrdinalIgnoreCase));

    private static bool IsFailureStatus(string? status) =>
        status != null && (status.Equals("Failed", StringComparison.OrdinalIgnoreCase) || status.Equals("Failure", StringComparison.OrdinalIgnoreCase));

    private async Task<HubtelCredentials?> GetCredentialsAsync(Guid schoolId, CancellationToken cancellationToken)
    {
        var result = await _finance.GetCredentialsForSchoolAsync(schoolId, cancellationToken);
        // Any unsuccessful lookup becomes null, which RunAsync treats as the school having no
        // credentials.
        return result.Succeeded ? result.Data : null;
    }
}
