/*
 * Moves a school's money through Hubtel: it shifts funds from the collection balance to the
 * disbursement balance, sends mobile-money and bank payouts, reads both balances and pages through
 * a transaction log. Each send path checks the amount and loads the school's verified credentials.
 * Unless a client reference is supplied, it returns a matching recent transaction instead of
 * sending again. Otherwise it saves a HubtelTransaction row keyed by a client reference, calls the
 * disbursement client with a webhook URL and applies the immediate result. Later outcomes reach
 * FinalizeSendAsync or FinalizeTransferAsync, which find the row by that reference, and
 * RefreshPendingStatusesAsync polls for them. Outcomes for a payslip line are copied onto the line
 * and can complete its payroll run.
 */
using System.Security.Cryptography;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Application.Payroll;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Payments;

namespace RalleTo.Application.Payments;

// Orchestrates every outbound Hubtel disbursement.
public class HubtelFinanceService : IHubtelFinanceService
{
    private readonly IApplicationDbContext _db;
    private readonly IHubtelDisbursementService _hubtel;
    /// <summary>
    /// Used only in GetCredentialsAsync, to turn the stored encrypted API secret back into the
    /// plain secret the Hubtel client needs.
    /// </summary>
    private readonly IHubtelSecretProtector _secretProtector;
    private readonly IAppInformationService _appInfo;
    private readonly IConfiguration _config;
    /// <summary>
    /// Queues the payslip notification job once a payslip line is paid; see
    /// ApplyToPayslipLineAsync.
    /// </summary>
    private readonly IBackgroundJobClient _backgroundJobs;
    private readonly ILogger<HubtelFinanceService> _logger;

    public HubtelFinanceService(
        IApplicationDbContext db,
        IHubtelDisbursementService hubtel,
        IHubtelSecretProtector secretProtector,
        IAppInformationService appInfo,
        IConfiguration config,
        IBackgroundJobClient backgroundJobs,
        ILogger<HubtelFinanceService> logger)
    {
        _db = db;
        _hubtel = hubtel;
        _secretProtector = secretProtector;
        _appInfo = appInfo;
        _config = config;
        _backgroundJobs = backgroundJobs;
        _logger = logger;
    }

    // Builds an absolute webhook URL for Hubtel to POST async results to.
    private async Task<string> BuildWebhookUrlAsync(string routeSegment, CancellationToken cancellationToken)
    {
        // The base URL comes from the app information store first, then configuration, then a
        // fixed default. TrimEnd removes a trailing '/' so that a base such as "x/" still yields
        // "x/webhooks/segment" with a single slash.
        var apiBase = (await _appInfo.GetStringAsync("ApiBaseUrl", cancellationToken)
                       ?? _config["App:ApiBaseUrl"]
                       ?? "https://api.renvovex.example").TrimEnd('/');
        return $"{apiBase}/webhooks/{routeSegment}";
    }

    /// <summary>
    /// Returns both balances even when one side can't be read: each side carries either an amount
    /// or an error reason, so the caller can show whichever is available.
    /// </summary>
    public async Task<Result<HubtelBalancesDto>> GetBalancesAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        // The disbursement account isn't required here, so a school with only collection set up
        // still gets its collection balance.
        var credentialsResult = await GetCredentialsAsync(schoolId, requireDisbursementAccount: false, cancellationToken);
        if (!credentialsResult.Succeeded)
            return Result<HubtelBalancesDto>.Failure(credentialsResult.Errors);
        var credentials = credentialsResult.Data!;

        var collection = await _hubtel.GetCollectionBalanceAsync(credentials, cancellationToken);

        // Without a disbursement account number the disbursement balance isn't requested; an error
        // reason is filled in instead, and the collection result is kept.
        var disbursement = credentials.DisbursementAccountNumber is null
            ? new HubtelBalanceQueryResult { ErrorReason = "This school's Hubtel Disbursement Account Number isn't set yet." }
            : await _hubtel.GetDisbursementBalanceAsync(credentials, cancellationToken);

        return Result<HubtelBalancesDto>.Success(new HubtelBalancesDto
        {
            CollectionBalanceMajor = collection.AmountMajor,
            CollectionBalanceError = collection.ErrorReason,
            DisbursementBalanceMajor = disbursement.AmountMajor,
            DisbursementBalanceError = disbursement.ErrorReason
        });
    }

    public async Task<Result<HubtelTransactionDto>> TransferToDisbursementAsync(
        Guid schoolId, TransferToDisbursementRequest request, string actor, string? actorName = null, CancellationToken cancellationToken = default)
    {
        // Zero and negative amounts are rejected before any database or Hubtel call.
        if (request.AmountMajor <= 0) return Result<HubtelTransactionDto>.Failure("Enter an amount greater than zero.");

        var credentialsResult = await GetCredentialsAsync(schoolId, requireDisbursementAccount: true, cancellationToken);
        if (!credentialsResult.Succeeded)
            return Result<HubtelTransactionDto>.Failure(credentialsResult.Errors);
        var credentials = credentialsResult.Data!;

        // A transfer of the same amount and description to the same disbursement account within
        // the last five minutes that hasn't failed is returned as it is. A repeated click then
        // yields the earlier transaction rather than a second transfer. The four nulls leave the
        // mobile-money and bank fields matching only rows where those are null.
        var duplicate = await FindRecentDuplicateAsync(schoolId, HubtelTransactionKind.BalanceTransfer, Money.ToMinor(request.AmountMajor), request.Description, null, null, null, null, credentials.DisbursementAccountNumber, cancellationToken);
        if (duplicate is not null)
            return Result<HubtelTransactionDto>.Success(Map(duplicate));

        // Format "N" gives 32 hex digits with no hyphens; this value is the key that later status
        // checks and finalize calls use to find the row.
        var reference = Guid.NewGuid().ToString("N");
        var txn = new HubtelTransaction
        {
            SchoolId = schoolId,
            Kind = HubtelTransactionKind.BalanceTransfer,
            AmountMinor = Money.ToMinor(request.AmountMajor),
            ClientReference = reference,
            Description = request.Description,
            DestinationAccountNumber = credentials.DisbursementAccountNumber,
            InitiatedByActor = actor,
            InitiatedByActorName = actorName
        };
        // The row is saved before Hubtel is called, so a result reported later by client reference
        // always finds a row to update. A failing call also leaves this record behind rather than
        // nothing.
        _db.HubtelTransactions.Add(txn);
        await _db.SaveChangesAsync(cancellationToken);

        var result = await _hubtel.TransferToDisbursementAsync(
            credentials,
            new HubtelBalanceTransferRequest
            {
                Description = request.Description,
                AmountMajor = request.AmountMajor,
                ClientReference = reference,
                DestinationAccountNumber = credentials.DisbursementAccountNumber!,
                PrimaryCallbackUrl = await BuildWebhookUrlAsync("hubtel-transfer", cancellationToken)
            },
            cancellationToken);

        // The immediate response decides whether the row is finished now or stays open for a later
        // finalize call; the DTO reflects the state after that.
        await ApplyImmediateResultAsync(txn, result, cancellationToken);
        return Result<HubtelTransactionDto>.Success(Map(txn));
    }

    public async Task<Result<HubtelTransactionDto>> SendMoneyAsync(
        Guid schoolId, SendMomoRequest request, string actor, string? actorName = null,
        Guid? payslipLineId = null, string? clientReference = null, CancellationToken cancellationToken = default)
    {
        if (request.AmountMajor <= 0) return Result<HubtelTransactionDto>.Failure("Enter an amount greater than zero.");

        var credentialsResult = await GetCredentialsAsync(schoolId, requireDisbursementAccount: true, cancellationToken);
        if (!credentialsResult.Succeeded)
            return Result<HubtelTransactionDto>.Failure(credentialsResult.Errors);
        var credentials = credentialsResult.Data!;

        // A payslip line always gets a fresh attempt's reference (the caller owns that
        // reference directly). A one-off payout falls back to the original 5-minute
        // duplicate-click guard when no reference was supplied.
        if (clientReference is null)
        {
            var duplicate = await FindRecentDuplicateAsync(schoolId, HubtelTransactionKind.SendMoney, Money.ToMinor(request.AmountMajor), request.Description, request.RecipientMsisdn, request.Channel, null, null, null, cancellationToken);
            if (duplicate is not null)
                return Result<HubtelTransactionDto>.Success(Map(duplicate));
        }

        // Only used when neither a payslip caller nor the duplicate check supplied a reference; a
        // caller-supplied reference is stored and sent as it is.
        clientReference ??= Guid.NewGuid().ToString("N");
        var txn = new HubtelTransaction
        {
            SchoolId = schoolId,
            Kind = HubtelTransactionKind.SendMoney,
            AmountMinor = Money.ToMinor(request.AmountMajor),
            ClientReference = clientReference,
            Description = request.Description,
            MomoNetwork = request.Channel,
            RecipientMsisdn = request.RecipientMsisdn,
            RecipientName = request.RecipientName,
            InitiatedByActor = actor,
            InitiatedByActorName = actorName,
            PayslipLineId = payslipLineId
        };
        _db.HubtelTransactions.Add(txn);
        // Saved before the request for the same reason as in TransferToDisbursementAsync: a later
        // callback or status check looks the row up by ClientReference and does nothing if it
        // isn't there.
        await _db.SaveChangesAsync(cancellationToken);

        var result = await _hubtel.SendMoneyAsync(
            credentials,
            new HubtelSendMoneyRequest
            {
                RecipientName = request.RecipientName,
                RecipientMsisdn = request.RecipientMsisdn,
                Channel = request.Channel,
                AmountMajor = request.AmountMajor,
                Description = request.Description,
                ClientReference = clientReference,
                PrimaryCallbackUrl = await BuildWebhookUrlAsync("hubtel-send-money", cancellationToken)
            },
            cancellationToken);

        await ApplyImmediateResultAsync(txn, result, cancellationToken);
        return Result<HubtelTransactionDto>.Success(Map(txn));
    }

    public async Task<Result<HubtelTransactionDto>> SendToBankAsync(
        Guid schoolId, SendToBankTransferRequest request, string actor, string? actorName = null,
        Guid? payslipLineId = null, string? clientReference = null, CancellationToken cancellationToken = default)
    {
        if (request.AmountMajor <= 0) return Result<HubtelTransactionDto>.Failure("Enter an amount greater than zero.");

        var credentialsResult = await GetCredentialsAsync(schoolId, requireDisbursementAccount: true, cancellationToken);
        if (!credentialsResult.Succeeded)
            return Result<HubtelTransactionDto>.Failure(credentialsResult.Errors);
        var credentials = credentialsResult.Data!;

        // Same rule as SendMoneyAsync: a caller-supplied reference skips the five-minute duplicate
        // check. Here the match is on bank account number and bank code instead of phone number
        // and network.
        if (clientReference is null)
        {
            var duplicate = await FindRecentDuplicateAsync(schoolId, HubtelTransactionKind.SendToBank, Money.ToMinor(request.AmountMajor), request.Description, null, null, request.BankAccountNumber, request.BankCode, null, cancellationToken);
            if (duplicate is not null)
                return Result<HubtelTransactionDto>.Success(Map(duplicate));
        }

        clientReference ??= Guid.NewGuid().ToString("N");
        var txn = new HubtelTransaction
        {
            SchoolId = schoolId,
            Kind = HubtelTransactionKind.SendToBank,
            AmountMinor = Money.ToMinor(request.AmountMajor),
            ClientReference = clientReference,
            Description = request.Description,
            BankCode = request.BankCode,
            BankAccountNumber = request.BankAccountNumber,
            RecipientName = request.BankAccountName,
            InitiatedByActor = actor,
            InitiatedByActorName = actorName,
            PayslipLineId = payslipLineId
        };
        _db.HubtelTransactions.Add(txn);
        await _db.SaveChangesAsync(cancellationToken);

        var result = await _hubtel.SendToBankAsync(
            credentials,
            new HubtelSendToBankRequest
            {
                BankCode = request.BankCode,
                AmountMajor = request.AmountMajor,
                Description = request.Description,
                BankAccountNumber = request.BankAccountNumber,
                BankAccountName = request.BankAccountName,
                ClientReference = clientReference,
                PrimaryCallbackUrl = await BuildWebhookUrlAsync("hubtel-send-money", cancellationToken)
            },
            cancellationToken);

        await ApplyImmediateResultAsync(txn, result, cancellationToken);
        return Result<HubtelTransactionDto>.Success(Map(txn));
    }

    public async Task<PagedResult<HubtelTransactionDto>> GetLogAsync(Guid schoolId, int page, int pageSize, CancellationToken cancellationToken = default)
    {
        // Out-of-range paging is clamped rather than rejected. For example page 0 with pageSize
        // 500 becomes page 1 with pageSize 100. Page 3 with pageSize 20 skips 40 rows and takes
        // 20.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        var query = _db.HubtelTransactions.AsNoTracking().Where(t => t.SchoolId == schoolId);
        // The total is counted over the same school filter before paging, so it covers every
        // transaction of the school, not just the returned page.
        var totalCount = await query.CountAsync(cancellationToken);
        var items = await query.OrderByDescending(t => t.CreatedAt)
            .Skip((page - 1) * pageSize).Take(pageSize).ToListAsync(cancellationToken);

        return new PagedResult<HubtelTransactionDto>
        {
            Items = items.Select(Map).ToList(),
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }

    public async Task<Result<RefreshTransactionLogResult>> RefreshPendingStatusesAsync(
        Guid schoolId, CancellationToken cancellationToken = default)
    {
        // Failed rows are re-checked as well as pending ones, but only those created in the last
        // seven days; a Failed row created eight days ago isn't queried again.
        var failedSince = DateTimeOffset.UtcNow.AddDays(-7);
        var pending = await _db.HubtelTransactions
            .Where(t => t.SchoolId == schoolId &&
                        (t.Status == HubtelTransactionStatus.Pending ||
                         (t.Status == HubtelTransactionStatus.Failed &&
                          t.CreatedAt >= failedSince)))
            .ToListAsync(cancellationToken);
        // Returning before the credentials lookup means a school with nothing to check gets zero
        // counts, even if its account isn't set up.
        if (pending.Count == 0)
            return Result<RefreshTransactionLogResult>.Success(new RefreshTransactionLogResult { Checked = 0, Updated = 0, Unreachable = 0 });

        var credentialsResult = await GetCredentialsAsync(schoolId, requireDisbursementAccount: true, cancellationToken);
        if (!credentialsResult.Succeeded)
            return Result<RefreshTransactionLogResult>.Failure(credentialsResult.Errors);
        var credentials = credentialsResult.Data!;

        var updated = 0;
        var unreachable = 0;
        foreach (var txn in pending)
        {
            try
            {
                // Balance transfers use the transfer-status endpoint and FinalizeTransferAsync.
                // Every other kind uses the transaction-status endpoint and FinalizeSendAsync,
                // which also updates payslip lines.
                if (txn.Kind == HubtelTransactionKind.BalanceTransfer)
                {
                    var transferStatus = await _hubtel.CheckTransferStatusAsync(credentials, txn.ClientReference, cancellationToken);
                    // A null status means no answer was obtained; the row stays as it is and
                    // counts as unreachable.
                    if (transferStatus is null)
                    {
                        unreachable++;
                        continue;
                    }

                    // Only "success" or "failed", in any letter case, changes the row. Any other
                    // status leaves it open and isn't counted as checked-and-updated.
                    if (string.Equals(transferStatus.Status, "success", StringComparison.OrdinalIgnoreCase))
                    {
                        await FinalizeTransferAsync(txn.ClientReference, success: true, null, cancellationToken);
                        updated++;
                    }
                    else if (string.Equals(transferStatus.Status, "failed", StringComparison.OrdinalIgnoreCase))
                    {
                        await FinalizeTransferAsync(txn.ClientReference, success: false, transferStatus.FailureReason, cancellationToken);
                        updated++;
                    }
                    continue;
                }

                var transactionStatus = await _hubtel.CheckTransactionStatusAsync(credentials, txn.ClientReference, cancellationToken);
                if (transactionStatus is null)
                {
                    unreachable++;
                    continue;
                }

                // A status that is neither a success word nor a failure word, such as a
                // still-processing value, leaves the row untouched and adds nothing to updated.
                if (IsSuccessStatus(transactionStatus.TransactionStatus))
                {
                    await FinalizeSendAsync(txn.ClientReference, success: true, transactionStatus.TransactionId, null, cancellationToken);
                    updated++;
                }
                else if (IsFailureStatus(transactionStatus.TransactionStatus))
                {
                    await FinalizeSendAsync(txn.ClientReference, success: false, transactionStatus.TransactionId, transactionStatus.TransactionStatus, cancellationToken);
                    updated++;
                }
            }
            catch (Exception ex)
            {
                // One failing reference is logged and counted as unreachable, and the loop goes on
                // with the rest instead of aborting the refresh.
                _logger.LogError(ex, "RefreshPendingStatusesAsync failed checking reference {Reference} for school {SchoolId}",
                    txn.ClientReference, schoolId);
                unreachable++;
            }
        }

        // Checked is the number of rows selected; Updated plus Unreachable can be less than that
        // when Hubtel reports a status that isn't final.
        return Result<RefreshTransactionLogResult>.Success(new RefreshTransactionLogResult
        {
            Checked = pending.Count, Updated = updated, Unreachable = unreachable
        });
    }

    // Spec 15.7 - order inquiries reuse `status`. Collection 'Success'/'Failed';
    // sub-agent transactions 'Success'/'Paid'/'Failure'/'Failed' - accept all four.
    private static bool IsSuccessStatus(string? status)
        => status is not null && (status.Equals("Success", StringComparison.OrdinalIgnoreCase) || status.Equals("Paid", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Compared case-insensitively, so "FAILED" and "failure" both count; null is never a failure.
    /// </summary>
    private static bool IsFailureStatus(string? status)
        => status is not null && (status.Equals("Failed", StringComparison.OrdinalIgnoreCase) || status.Equals("Failure", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Applies a final send or bank-payout outcome to the row with this client reference. It copies
    /// the outcome to the linked payslip line if there is one and saves everything in one call.
    /// </summary>
    public async Task FinalizeSendAsync(string clientReference, bool success, string? hubtelTransactionId, string? failureReason, CancellationToken cancellationToken = default)
    {
        var txn = await _db.HubtelTransactions.FirstOrDefaultAsync(t => t.ClientReference == clientReference, cancellationToken);
        // A Success row is left as it is, so a repeated or late callback can't flip a paid
        // transaction back to Failed or run the payslip update twice. A Failed row can still
        // become Success, and a repeated failure leaves it, and a line a retry has paid, alone.
        if (txn is null || txn.Status == HubtelTransactionStatus.Success
            || (!success && txn.Status == HubtelTransactionStatus.Failed)) return; // unknown reference / idempotency guard

        txn.Status = success ? HubtelTransactionStatus.Success : HubtelTransactionStatus.Failed;
        // The first Hubtel transaction id recorded is kept; a later call with a different or null
        // id doesn't replace it.
        txn.HubtelTransactionId ??= hubtelTransactionId;
        // Clearing the reason on success matters when a Failed row turns into Success, so no stale
        // failure text is left behind.
        txn.FailureReason = success ? null : failureReason;
        txn.CompletedAt = DateTimeOffset.UtcNow;
        txn.UpdatedAt = DateTimeOffset.UtcNow;

        // The payslip line is updated before the single SaveChangesAsync below, so the transaction
        // and line changes are saved together.
        if (txn.PayslipLineId.HasValue)
            await ApplyToPayslipLineAsync(txn.PayslipLineId.Value, txn.ClientReference, txn.HubtelTransactionId, success, failureReason, cancellationToken);

        await _db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Unlike FinalizeSendAsync, only a Success row is left untouched here; a Failed row can be
    /// written again with a new status and failure reason. No payslip line is involved.
    /// </summary>
    public async Task FinalizeTransferAsync(string clientReference, bool success, string? failureReason, CancellationToken cancellationToken = default)
    {
        var txn = await _db.HubtelTransactions.FirstOrDefaultAsync(t => t.ClientReference == clientReference, cancellationToken);
        if (txn is null || txn.Status == HubtelTransactionStatus.Success) return;

        txn.Status = success ? HubtelTransactionStatus.Success : HubtelTransactionStatus.Failed;
        txn.FailureReason = success ? null : failureReason;
        txn.CompletedAt = DateTimeOffset.UtcNow;
        txn.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Spans every school, with no school filter. Example: with staleAfter of 30 minutes, a Pending
    /// row created 45 minutes ago is returned and one created 10 minutes ago isn't.
    /// </summary>
    public Task<List<HubtelTransaction>> GetStalePendingAsync(TimeSpan staleAfter, CancellationToken cancellationToken = default)
    {
        var cutoff = DateTimeOffset.UtcNow - staleAfter;
        return _db.HubtelTransactions.Where(t => t.Status == HubtelTransactionStatus.Pending && t.CreatedAt <= cutoff).ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Returns the newest matching transaction created within the last five minutes whose status
    /// isn't Failed. A failed attempt therefore never blocks a retry with the same details. Every
    /// field is compared with ==, so a null argument matches only rows where that field is null.
    /// </summary>
    private async Task<HubtelTransaction?> FindRecentDuplicateAsync(
        Guid schoolId, HubtelTransactionKind kind, long amountMinor, string? description,
        string? recipientMsisdn, string? momoNetwork, string? bankAccountNumber, string? bankCode,
        string? destinationAccountNumber, CancellationToken cancellationToken)
    {
        var window = DateTimeOffset.UtcNow.AddMinutes(-5);
        return await _db.HubtelTransactions
            .Where(t => t.SchoolId == schoolId
                        && t.Kind == kind
                        && t.AmountMinor == amountMinor
                        && t.Description == description
                        && t.RecipientMsisdn == recipientMsisdn
                        && t.MomoNetwork == momoNetwork
                        && t.BankAccountNumber == bankAccountNumber
                        && t.BankCode == bankCode
                        && t.DestinationAccountNumber == destinationAccountNumber
                        && t.Status != HubtelTransactionStatus.Failed
                        && t.CreatedAt >= window)
            .OrderByDescending(t => t.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);
    }

    private async Task ApplyToPayslipLineAsync(Guid payslipLineId, string clientReference, string? hubtelTransactionId, bool success, string? failureReason, CancellationToken cancellationToken)
    {
        // The run is loaded with the line because a success may change the run's status and is
        // needed for the notification job. A line that no longer exists is skipped silently.
        var line = await _db.PayslipLines.Include(l => l.PayrollRun)
            .FirstOrDefaultAsync(l => l.Id == payslipLineId, cancellationToken);
        if (line is null) return;

        line.DisbursementStatus = success ? PayslipDisbursementStatus.Success : PayslipDisbursementStatus.Failed;
        line.DisbursementFailureReason = success ? null : failureReason;
        // The line always points to the latest reference applied to it, so a retry with a new
        // reference replaces the earlier one.
        line.DisbursementClientReference = clientReference;
        line.HubtelTransactionId ??= hubtelTransactionId;
        line.UpdatedAt = DateTimeOffset.UtcNow;

        if (success)
        {
            // Payment method and paid time are set only on success; a failure changes the
            // disbursement status and reason but leaves any earlier payment fields alone.
            line.PaymentMethod = PayslipPaymentMethod.HubtelDisbursement;
            line.PaidAt = DateTimeOffset.UtcNow;
            var run = line.PayrollRun;
            // This line's PaidAt is set in memory but not saved yet, so the database query
            // excludes it by id and requires every other line of the run to be paid. Example:
            // three lines, two already paid, this one succeeding gives true and the run becomes
            // Completed.
            if (await _db.PayslipLines.Where(l => l.PayrollRunId == run.Id).AllAsync(l => l.Id == line.Id || l.PaidAt != null, cancellationToken))
            {
                run.Status = PayrollRunStatus.Completed;
                run.UpdatedAt = DateTimeOffset.UtcNow;
            }
            // The job is queued here, while the line and run changes are saved by the caller's
            // SaveChangesAsync afterwards.
            _backgroundJobs.Enqueue<IPayslipNotificationService>(s => s.SendPayslipAsync(run.SchoolId, run.Id, line.Id, CancellationToken.None));
        }
    }

    private async Task ApplyImmediateResultAsync(HubtelTransaction txn, HubtelDisbursementResult result, CancellationToken cancellationToken)
    {
        // A pending response leaves Status and CompletedAt alone, so the row stays open until a
        // finalize call or status refresh settles it.
        if (!result.Pending)
        {
            txn.Status = result.Success ? HubtelTransactionStatus.Success : HubtelTransactionStatus.Failed;
            txn.FailureReason = result.Success ? null : result.Message;
            txn.CompletedAt = DateTimeOffset.UtcNow;
        }
        // The id from the immediate response is always written, even when it is null, unlike the
        // ??= in the finalize paths.
        txn.HubtelTransactionId = result.Data?.TransactionId;
        txn.UpdatedAt = DateTimeOffset.UtcNow;

        // A final result goes through the full payslip update. A pending one only marks the line
        // Pending with the reference and id, so it can be matched when the outcome arrives.
        if (txn.PayslipLineId.HasValue && !result.Pending)
            await ApplyToPayslipLineAsync(txn.PayslipLineId.Value, txn.ClientReference, txn.HubtelTransactionId, result.Success, result.Message, cancellationToken);
        else if (txn.PayslipLineId.HasValue)
        {
            // still pending - mark the line pending explicitly so the UI can show "awaiting callback"
            var line = await _db.PayslipLines.FirstOrDefaultAsync(l => l.Id == txn.PayslipLineId.Value, cancellationToken);
            if (line is not null)
            {
                line.DisbursementStatus = PayslipDisbursementStatus.Pending;
                line.DisbursementClientReference = txn.ClientReference;
                line.HubtelTransactionId = txn.HubtelTransactionId;
                line.UpdatedAt = DateTimeOffset.UtcNow;
            }
        }

        // Only a definite failure is logged; a pending response isn't treated as a failure.
        if (!result.Success && !result.Pending)
            _logger.LogWarning("Hubtel disbursement failed for transaction {TransactionId} (school {SchoolId}): {Message}",
                txn.Id, txn.SchoolId, result.Message);

        // Saves the transaction row together with any payslip line and run changes made above.
        await _db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Uses the strict form, so a school without a disbursement account number gets a failure
    /// rather than partial credentials.
    /// </summary>
    public Task<Result<HubtelCredentials>> GetCredentialsForSchoolAsync(Guid schoolId, CancellationToken cancellationToken = default)
        => GetCredentialsAsync(schoolId, requireDisbursementAccount: true, cancellationToken);

    // Always from the school's own DB row, never from
    // IOptions<HubtelOptions>.
    private async Task<Result<HubtelCredentials>> GetCredentialsAsync(Guid schoolId, bool requireDisbursementAccount, CancellationToken cancellationToken)
    {
        // Read without tracking, since the account row is only read to build credentials and never
        // changed here.
        var account = await _db.SchoolHubtelAccounts.AsNoTracking()
            .FirstOrDefaultAsync(a => a.SchoolId == schoolId, cancellationToken);
        // All of these must hold: the account row exists, is Verified, and has an API key, an
        // encrypted secret and a merchant account. Any one missing gives the same setup message.
        if (account is null || account.Status != HubtelAccountStatus.Verified || account.ApiKey is null || account.EncryptedApiSecret is null || account.MerchantAccount is null)
            return Result<HubtelCredentials>.Failure("This school's payment account needs to be set up and verified first.");

        if (requireDisbursementAccount && account.DisbursementAccountNumber is null)
            return Result<HubtelCredentials>.Failure("This school's Hubtel Disbursement Account Number isn't set yet - contact Renvovex to have it added.");

        // The disbursement account number may be null here only when requireDisbursementAccount is
        // false, as in GetBalancesAsync.
        return Result<HubtelCredentials>.Success(new HubtelCredentials(
            account.ApiKey,
            _secretProtector.Unprotect(account.EncryptedApiSecret),
            account.MerchantAccount,
            account.DisbursementAccountNumber));
    }

    /// <summary>
    /// Kind and Status are sent as their enum names, and the stored minor-unit amount is converted
    /// back to a major amount with Money.ToMajor.
    /// </summary>
    private static HubtelTransactionDto Map(HubtelTransaction t) => new()
    {
        Id = t.Id,
        Kind = t.Kind.ToString(),
        Status = t.Status.ToString(),
        AmountMajor = Money.ToMajor(t.AmountMinor),
        ClientReference = t.ClientReference,
        HubtelTransactionId = t.HubtelTransactionId,
        Description = t.Description,
        MomoNetwork = t.MomoNetwork,
        RecipientMsisdn = t.RecipientMsisdn,
        BankCode = t.BankCode,
        BankAccountNumber = t.BankAccountNumber,
        RecipientName = t.RecipientName,
        DestinationAccountNumber = t.DestinationAccountNumber,
        InitiatedByActor = t.InitiatedByActor,
        InitiatedByActorName = t.InitiatedByActorName,
        FailureReason = t.FailureReason,
        CreatedAt = t.CreatedAt,
        CompletedAt = t.CompletedAt,
        PayslipLineId = t.PayslipLineId
    };
}
