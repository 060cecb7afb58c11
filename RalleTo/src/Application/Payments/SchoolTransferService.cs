/*
 * Manages a school's outgoing Paystack transfers, from creating the request through execution to
 * final settlement, using a wallet whose available balance is its stored balance minus every
 * transfer line still Pending. A request is created either as a single wallet withdrawal or as a
 * payroll disbursement built from an Approved run's unpaid payslip lines. A platform admin then
 * claims it in ExecuteRequestAsync, which creates Paystack recipients and starts one bulk
 * transfer. Each accepted line stays Pending until FinalizeTransferLineAsync is called with its
 * Paystack reference. Only at that point is the wallet debited and the payslip line, payroll run
 * and request moved to their final statuses.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;
using EvvoRix.Payments;

namespace RalleTo.Application.Payments;

/// <summary>
/// Every amount is held in minor units as a long and converted with Money only at the edges:
/// request input, DTOs and message text.
/// </summary>
public class SchoolTransferService : ISchoolTransferService
{
    private readonly IApplicationDbContext _db;
    private readonly IPaystackTransferService _paystackTransfers;
    private readonly IAppInformationService _appInfo;
    private readonly IPlatformSmsService _platformSms;
    private readonly IEmailSender _email;
    private readonly IConfiguration _configuration;

    public SchoolTransferService(
        IApplicationDbContext db,
        IPaystackTransferService paystackTransfers,
        IAppInformationService appInfo,
        IPlatformSmsService platformSms,
        IEmailSender email,
        IConfiguration configuration)
    {
        _db = db;
        _paystackTransfers = paystackTransfers;
        _appInfo = appInfo;
        _platformSms = platformSms;
        _email = email;
        _configuration = configuration;
    }

    public async Task<Result<SchoolTransferRequestDto>> CreateWalletWithdrawalRequestAsync(
        Guid schoolId,
        CreateWalletWithdrawalRequest request,
        string actor,
        CancellationToken cancellationToken = default)
    {
        // A zero or negative amount is rejected before any database work.
        if (request.AmountMajor <= 0)
        {
            return Result<SchoolTransferRequestDto>.Failure("Enter an amount greater than zero.");
        }

        var amountMinor = Money.ToMinor(request.AmountMajor);
        // The fee depends only on the recipient type, so it is known before the balance check and
        // is reserved along with the amount.
        var feeMinor = await GetTransferFeeMinorAsync(request.RecipientType, cancellationToken);

        var wallet = await _db.SchoolWallets.FirstOrDefaultAsync(w => w.SchoolId == schoolId, cancellationToken);
        // A school with no wallet row counts as a balance of zero, so any positive withdrawal
        // fails the check below.
        var balanceMinor = wallet?.BalanceMinor ?? 0;
        var pendingMinor = await GetPendingOutgoingMinorAsync(schoolId, cancellationToken);
        // Funds already committed to Pending lines are treated as spent. For example, balance
        // 10000 and pending 2000 leave 8000 available: amount 7000 plus fee 800 (7800) passes,
        // while 7500 plus 800 (8300) is refused.
        var availableMinor = balanceMinor - pendingMinor;
        if (availableMinor < amountMinor + feeMinor)
        {
            return Result<SchoolTransferRequestDto>.Failure("This amount, plus the transfer fee, is more than the wallet's available balance.");
        }

        // Only one withdrawal per school may be in PendingReview or Executing at a time. Payroll
        // disbursement requests do not count toward this limit.
        var alreadyPending = await _db.SchoolTransferRequests.AnyAsync(
            r => r.SchoolId == schoolId && r.Kind == SchoolTransferRequestKind.WalletWithdrawal
                && (r.Status == SchoolTransferRequestStatus.PendingReview || r.Status == SchoolTransferRequestStatus.Executing),
            cancellationToken);
        if (alreadyPending)
        {
            return Result<SchoolTransferRequestDto>.Failure("A withdrawal request is already pending review.");
        }

        // The request total includes the fee, while the single line keeps amount and fee apart so
        // that settlement can debit both and describe the fee.
        var transferRequest = new SchoolTransferRequest
        {
            SchoolId = schoolId,
            Kind = SchoolTransferRequestKind.WalletWithdrawal,
            TotalAmountMinor = amountMinor + feeMinor,
            RequestedByActor = actor,
        };
        // The line's PaystackReference is a fresh 32-hex-digit GUID. It becomes the transfer
        // reference sent to Paystack, the key that FinalizeTransferLineAsync looks the line up by,
        // and part of the wallet entry's idempotency key.
        transferRequest.Lines.Add(new SchoolTransferRequestLine
        {
            RecipientName = request.RecipientName,
            RecipientType = request.RecipientType,
            RecipientAccountNumber = request.RecipientAccountNumber,
            RecipientBankOrMomoCode = request.RecipientBankOrMomoCode,
            AmountMinor = amountMinor,
            FeeMinor = feeMinor,
            Description = request.Description,
            PaystackReference = Guid.NewGuid().ToString("N"),
        });

        // Once saved, the new Pending line is immediately counted by GetPendingOutgoingMinorAsync,
        // so later requests see the reduced available balance.
        _db.SchoolTransferRequests.Add(transferRequest);
        await _db.SaveChangesAsync(cancellationToken);

        // The request is re-read through MapAsync to pick up the school's name for the
        // notification text.
        var dto = await MapAsync(transferRequest.Id, cancellationToken);

        // The admin is notified only after the save. If sending throws, the request is already
        // stored and the exception still reaches the caller.
        await NotifyPlatformAdminOfWithdrawalRequestAsync(
            dto.SchoolName ?? "A school", request.AmountMajor, Money.ToMajor(feeMinor), request.Description, cancellationToken);

        return Result<SchoolTransferRequestDto>.Success(dto);
    }

    /// <summary>
    /// Only the exact string "mobile_money" gets the mobile-money fee; every other recipient type
    /// is charged the bank fee. If the setting is missing, the defaults are 1 for mobile money and
    /// 8 for bank, in major units.
    /// </summary>
    private async Task<long> GetTransferFeeMinorAsync(string recipientType, CancellationToken cancellationToken)
    {
        var isMomo = recipientType == "mobile_money";
        var key = isMomo ? "PaystackMoMoTransferFee" : "PaystackBankTransferFee";
        var feeMajor = await _appInfo.GetDecimalAsync(key, cancellationToken) ?? (isMomo ? 1m : 8m);
        return Money.ToMinor(feeMajor);
    }

    /// <summary>
    /// Each channel is independent: SMS goes out only if an admin phone is configured, and email
    /// only if an admin email is configured. With neither set, nothing is sent.
    /// </summary>
    private async Task NotifyPlatformAdminOfWithdrawalRequestAsync(
        string schoolName, decimal amountMajor, decimal feeMajor, string description, CancellationToken cancellationToken)
    {
        var adminPhone = _configuration["RenvovexDev:PlatformAdminPhone"];
        var adminEmail = _configuration["RenvovexDev:PlatformAdminEmail"];

        if (!string.IsNullOrWhiteSpace(adminPhone))
        {
            var message = $"Renvovex alert: {schoolName} requested a withdrawal of GHS {amountMajor:0.00} (fee GHS {feeMajor:0.00}). Review it in Console.";
            await _platformSms.SendAsync(schoolId: null, [adminPhone], message, "Platform Wallet Withdrawal Requested", cancellationToken);
        }

        if (!string.IsNullOrWhiteSpace(adminEmail))
        {
            var html = PlatformEmails.WalletWithdrawalRequestedHtml(schoolName, amountMajor, feeMajor, description);
            await _email.SendAsync(adminEmail, "Platform Admin", $"{schoolName} requested a withdrawal", html, cancellationToken);
        }
    }

    /// <summary>
    /// The run must belong to the given school. When onlyLineIds is given, it narrows the
    /// disbursement to those payslip lines; lines whose IDs don't match are simply ignored.
    /// </summary>
    public async Task<Result<SchoolTransferRequestDto>> CreatePayrollDisbursementRequestAsync(
        Guid schoolId,
        Guid payrollRunId,
        string actor,
        IReadOnlyCollection<Guid>? onlyLineIds = null,
        CancellationToken cancellationToken = default)
    {
        var run = await _db.PayrollRuns
            .Include(r => r.Lines)
            .FirstOrDefaultAsync(r => r.Id == payrollRunId && r.SchoolId == schoolId, cancellationToken);
        if (run is null)
        {
            return Result<SchoolTransferRequestDto>.Failure("Payroll run not found.");
        }
        // Runs in any status other than Approved are refused, so neither drafts nor Completed runs
        // can be paid out.
        if (run.Status != PayrollRunStatus.Approved)
        {
            return Result<SchoolTransferRequestDto>.Failure("Only an Approved run can be disbursed.");
        }

        // Lines that are already paid are dropped here. ValidateLineForDisbursement still checks
        // PaidAt for lines that reach it.
        var candidateLines = run.Lines.Where(l => l.PaidAt == null);
        if (onlyLineIds is not null)
        {
            candidateLines = candidateLines.Where(l => onlyLineIds.Contains(l.Id));
        }

        var disbursableLines = new List<SchoolTransferRequestLine>();
        var skipped = new List<string>();
        foreach (var line in candidateLines)
        {
            // Lines with a problem are collected as "name: reason" strings rather than failing the
            // whole request. These messages are returned only when no line at all can be
            // disbursed.
            var missing = ValidateLineForDisbursement(line);
            if (missing is not null)
            {
                skipped.Add($"{line.StaffNameSnapshot}: {missing}");
                continue;
            }

            // The payout account is taken from the snapshots stored on the payslip line, not from
            // the staff member's current details. The recipient name prefers the resolved account
            // name over the staff name.
            var isMomo = line.PayoutChannelSnapshot == PayoutChannel.MobileMoney;
            disbursableLines.Add(new SchoolTransferRequestLine
            {
                RecipientName = line.ResolvedAccountNameSnapshot ?? line.StaffNameSnapshot,
                RecipientType = isMomo ? "mobile_money" : "ghipss",
                RecipientAccountNumber = isMomo ? line.MomoNumberSnapshot! : line.BankAccountNumberSnapshot!,
                RecipientBankOrMomoCode = isMomo ? line.MomoNetworkSnapshot! : line.BankCodeSnapshot!,
                AmountMinor = line.NetPayMinor,
                Description = $"Salary - {line.StaffNameSnapshot}",
                PayslipLineId = line.Id,
                PaystackReference = Guid.NewGuid().ToString("N"),
            });
        }

        // With nothing to disburse, the caller gets the per-line reasons, or a generic message if
        // the run had no candidate lines.
        if (disbursableLines.Count == 0)
        {
            return Result<SchoolTransferRequestDto>.Failure(skipped.Count > 0 ? skipped.ToArray() : ["No disbursable lines found in this run."]);
        }

        var wallet = await _db.SchoolWallets.FirstOrDefaultAsync(w => w.SchoolId == schoolId, cancellationToken);
        var balanceMinor = wallet?.BalanceMinor ?? 0;
        var pendingMinor = await GetPendingOutgoingMinorAsync(schoolId, cancellationToken);
        // These lines set no FeeMinor, so the total and this balance check cover net pay only.
        var totalNeededMinor = disbursableLines.Sum(l => l.AmountMinor);
        if (balanceMinor - pendingMinor < totalNeededMinor)
        {
            return Result<SchoolTransferRequestDto>.Failure("The wallet's available balance doesn't cover this run's disbursable total.");
        }

        // PayrollRunId links the request back to its run; each line's PayslipLineId links back to
        // its payslip line.
        var transferRequest = new SchoolTransferRequest
        {
            SchoolId = schoolId,
            Kind = SchoolTransferRequestKind.PayrollDisbursement,
            TotalAmountMinor = totalNeededMinor,
            RequestedByActor = actor,
            PayrollRunId = run.Id,
        };
        foreach (var line in disbursableLines)
        {
            transferRequest.Lines.Add(line);
        }

        _db.SchoolTransferRequests.Add(transferRequest);

        // Each payslip line is marked Pending and given the same reference as its transfer line.
        // This blocks a second request for the same line until execution or settlement marks it
        // Failed or Success.
        foreach (var line in disbursableLines)
        {
            var payslipLine = run.Lines.First(l => l.Id == line.PayslipLineId!.Value);
            payslipLine.DisbursementStatus = PayslipDisbursementStatus.Pending;
            payslipLine.DisbursementClientReference = line.PaystackReference;
            payslipLine.UpdatedAt = DateTimeOffset.UtcNow;
        }

        // A single SaveChangesAsync commits the request, its lines and the payslip updates
        // together.
        await _db.SaveChangesAsync(cancellationToken);
        return Result<SchoolTransferRequestDto>.Success(await MapAsync(transferRequest.Id, cancellationToken));
    }

    /// <summary>
    /// Returns null when the line can be paid, or a human-readable reason when it cannot. A Failed
    /// disbursement status is not blocked, so failed lines can be requested again.
    /// </summary>
    private static string? ValidateLineForDisbursement(PayslipLine line)
    {
        if (line.PaidAt is not null)
        {
            return "This line is already paid.";
        }
        if (line.DisbursementStatus == PayslipDisbursementStatus.Pending)
        {
            return "A disbursement for this line is already in progress.";
        }

        // Mobile money needs both a network and a number. The network is later sent as the
        // bank-or-MoMo code.
        if (line.PayoutChannelSnapshot == PayoutChannel.MobileMoney
            && !string.IsNullOrWhiteSpace(line.MomoNetworkSnapshot)
            && !string.IsNullOrWhiteSpace(line.MomoNumberSnapshot))
        {
            return null;
        }

        // GetValueOrDefault makes a null channel compare as the enum's default value. A bank
        // payout needs both a bank code and an account number.
        if (line.PayoutChannelSnapshot.GetValueOrDefault() == PayoutChannel.BankAccount
            && !string.IsNullOrWhiteSpace(line.BankCodeSnapshot)
            && !string.IsNullOrWhiteSpace(line.BankAccountNumberSnapshot))
        {
            return null;
        }

        return "This staff member has no payout account on file for this run.";
    }

    /// <summary>
    /// Pages start at 1, and the page size is clamped to 1–100. For example, page 3 with size 20
    /// skips 40 requests. Results are newest first, and the school name is left null because the
    /// school is the caller's own.
    /// </summary>
    public async Task<PagedResult<SchoolTransferRequestDto>> GetSchoolRequestsAsync(Guid schoolId, int page, int pageSize, CancellationToken cancellationToken = default)
    {
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        var query = _db.SchoolTransferRequests.AsNoTracking().Include(r => r.Lines).Where(r => r.SchoolId == schoolId);
        var totalCount = await query.CountAsync(cancellationToken);
        // The count is taken before paging so that TotalCount reflects every request for the
        // school.
        var items = await query.OrderByDescending(r => r.CreatedAt).Skip((page - 1) * pageSize).Take(pageSize)
            .Select(r => ToDto(r, null))
            .ToListAsync(cancellationToken);
        return new PagedResult<SchoolTransferRequestDto>
        {
            Items = items,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount,
        };
    }

    /// <summary>
    /// Lists requests across all schools that still need admin attention or are awaiting
    /// settlement, oldest first, so the longest-waiting request appears at the top.
    /// </summary>
    public async Task<PagedResult<SchoolTransferRequestDto>> GetPendingRequestsAsync(int page, int pageSize, CancellationToken cancellationToken = default)
    {
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        var query = _db.SchoolTransferRequests.AsNoTracking().Include(r => r.Lines)
            .Where(r => r.Status == SchoolTransferRequestStatus.PendingReview || r.Status == SchoolTransferRequestStatus.Executing);
        var totalCount = await query.CountAsync(cancellationToken);
        // The school name comes from the navigation inside the projection, since this list spans
        // many schools.
        var items = await query.OrderBy(r => r.CreatedAt).Skip((page - 1) * pageSize).Take(pageSize)
            .Select(r => ToDto(r, r.School.Name))
            .ToListAsync(cancellationToken);
        return new PagedResult<SchoolTransferRequestDto>
        {
            Items = items,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount,
        };
    }

    /// <summary>
    /// Builds the summary fields with ToDto, then adds one entry per line showing its recipient,
    /// amount, fee, status and failure reason.
    /// </summary>
    public async Task<Result<SchoolTransferRequestDetailDto>> GetRequestDetailAsync(Guid requestId, CancellationToken cancellationToken = default)
    {
        var request = await _db.SchoolTransferRequests.AsNoTracking()
            .Include(r => r.Lines)
            .Include(r => r.School)
            .FirstOrDefaultAsync(r => r.Id == requestId, cancellationToken);
        if (request is null)
        {
            return Result<SchoolTransferRequestDetailDto>.Failure("Transfer request not found.");
        }

        var dto = ToDto(request, request.School.Name);
        return Result<SchoolTransferRequestDetailDto>.Success(new SchoolTransferRequestDetailDto
        {
            Id = dto.Id,
            SchoolId = dto.SchoolId,
            SchoolName = dto.SchoolName,
            Kind = dto.Kind,
            Status = dto.Status,
            TotalAmountMajor = dto.TotalAmountMajor,
            LineCount = dto.LineCount,
            RequestedByActor = dto.RequestedByActor,
            ExecutedByPlatformAdminActor = dto.ExecutedByPlatformAdminActor,
            ExecutedAt = dto.ExecutedAt,
            ExecutionNote = dto.ExecutionNote,
            CancelledReason = dto.CancelledReason,
            CreatedAt = dto.CreatedAt,
            Lines = request.Lines.Select(l => new SchoolTransferRequestLineDto
            {
                Id = l.Id,
                RecipientName = l.RecipientName,
                RecipientType = l.RecipientType,
                RecipientAccountNumber = l.RecipientAccountNumber,
                AmountMajor = Money.ToMajor(l.AmountMinor),
                FeeMajor = Money.ToMajor(l.FeeMinor),
                Status = l.Status.ToString(),
                FailureReason = l.FailureReason,
            }).ToList(),
        });
    }

    /// <summary>
    /// Can run only once per request. Recipients are created one line at a time, then a single bulk
    /// transfer is sent. The wallet is not debited here; accepted lines stay Pending and keep their
    /// amount reserved until FinalizeTransferLineAsync settles them.
    /// </summary>
    public async Task<Result<SchoolTransferRequestDto>> ExecuteRequestAsync(
        Guid requestId,
        string platformAdminActor,
        string? executionNote,
        CancellationToken cancellationToken = default)
    {
        // Atomic claim: only one concurrent caller wins this conditional update.
        var claimed = await _db.SchoolTransferRequests
            .Where(r => r.Id == requestId && r.Status == SchoolTransferRequestStatus.PendingReview)
            .ExecuteUpdateAsync(setters => setters
                .SetProperty(r => r.Status, SchoolTransferRequestStatus.Executing)
                .SetProperty(r => r.ExecutedByPlatformAdminActor, platformAdminActor)
                .SetProperty(r => r.ExecutedAt, DateTimeOffset.UtcNow)
                .SetProperty(r => r.ExecutionNote, executionNote),
                cancellationToken);
        // Zero rows updated means the request does not exist, was already claimed by another
        // caller, or has left PendingReview. ExecuteUpdateAsync writes straight to the database,
        // so a successful claim stays Executing even if a later step throws.
        if (claimed == 0)
        {
            return Result<SchoolTransferRequestDto>.Failure("This request has already been executed or is no longer pending.");
        }

        // The request is loaded after the claim, with change tracking, so the status and line
        // edits below are saved by the final SaveChangesAsync.
        var request = await _db.SchoolTransferRequests.Include(r => r.Lines).FirstAsync(r => r.Id == requestId, cancellationToken);

        // Only Pending lines are sent; lines already Failed or Success are left as they are.
        var pendingLines = request.Lines.Where(l => l.Status == SchoolTransferLineStatus.Pending).ToList();

        var recipientResults = new Dictionary<Guid, PaystackRecipientResult>();
        foreach (var line in pendingLines)
        {
            recipientResults[line.Id] = await _paystackTransfers.CreateRecipientAsync(
                new PaystackRecipientRequest(line.RecipientType, line.RecipientName, line.RecipientAccountNumber, line.RecipientBankOrMomoCode),
                cancellationToken);
        }

        // A line whose recipient could not be created never reaches the bulk transfer and is
        // failed with Paystack's message.
        var resolvable = pendingLines.Where(l => recipientResults[l.Id].Success).ToList();

        foreach (var line in pendingLines.Where(l => !recipientResults[l.Id].Success))
        {
            line.Status = SchoolTransferLineStatus.Failed;
            line.FailureReason = recipientResults[line.Id].Message;
        }

        if (resolvable.Count > 0)
        {
            // Each bulk line carries the line's own reference, which is used both to match results
            // back and, later, to identify the line at settlement.
            var bulkLines = resolvable.Select(l => new PaystackBulkTransferLine(
                recipientResults[l.Id].RecipientCode!,
                l.AmountMinor,
                l.PaystackReference,
                l.Description)).ToList();

            var bulkResults = await _paystackTransfers.InitiateBulkTransferAsync(bulkLines, cancellationToken);
            // ToDictionary requires results to have unique references; the GUID references make
            // this hold for lines created here.
            var bulkResultsByReference = bulkResults.ToDictionary(r => r.Reference);

            foreach (var line in resolvable)
            {
                line.PaystackRecipientCode = recipientResults[line.Id].RecipientCode;
                // An accepted line keeps Pending status and stores its transfer code. A line with
                // no matching result, or one that was not accepted, is failed.
                if (bulkResultsByReference.TryGetValue(line.PaystackReference, out var bulkResult) && bulkResult.Accepted)
                {
                    line.PaystackTransferCode = bulkResult.TransferCode;
                }
                else
                {
                    line.Status = SchoolTransferLineStatus.Failed;
                    line.FailureReason = bulkResultsByReference.TryGetValue(line.PaystackReference, out var failedResult)
                        ? failedResult.Message
                        : "Not accepted by Paystack.";
                }
            }
        }

        // Any line still Pending leaves the request Executing; otherwise it is Failed when every
        // line failed, and PartiallyFailed when only some did. A request with no lines at all ends
        // as Failed, because All is true on an empty set.
        request.Status = request.Lines.Any(l => l.Status == SchoolTransferLineStatus.Pending)
            ? SchoolTransferRequestStatus.Executing
            : (request.Lines.All(l => l.Status == SchoolTransferLineStatus.Failed) ? SchoolTransferRequestStatus.Failed : SchoolTransferRequestStatus.PartiallyFailed);

        // Payroll lines that failed here mark their payslip line's disbursement as Failed with the
        // same reason, which makes them eligible for a new disbursement request.
        foreach (var failedLine in pendingLines.Where(l => l.Status == SchoolTransferLineStatus.Failed && l.PayslipLineId != null))
        {
            var payslipLineId = failedLine.PayslipLineId!.Value;
            var payslipLine = await _db.PayslipLines.FirstOrDefaultAsync(p => p.Id == payslipLineId, cancellationToken);
            if (payslipLine is not null)
            {
                payslipLine.DisbursementStatus = PayslipDisbursementStatus.Failed;
                payslipLine.DisbursementFailureReason = failedLine.FailureReason;
                payslipLine.UpdatedAt = DateTimeOffset.UtcNow;
            }
        }

        await _db.SaveChangesAsync(cancellationToken);

        return Result<SchoolTransferRequestDto>.Success(await MapAsync(request.Id, cancellationToken));
    }

    /// <summary>
    /// Settles one transfer line, identified by its Paystack reference. An unknown reference, or a
    /// line that is already Success, does nothing, so repeated success notifications are no-ops.
    /// </summary>
    public async Task FinalizeTransferLineAsync(string paystackReference, bool success, string? failureReason, CancellationToken cancellationToken = default)
    {
        var line = await _db.SchoolTransferRequestLines
            .Include(l => l.SchoolTransferRequest)
                .ThenInclude(r => r.Lines)
            .FirstOrDefaultAsync(l => l.PaystackReference == paystackReference, cancellationToken);
        // A line that is already Failed can still be moved to Success or Failed by a later call.
        if (line is null || line.Status == SchoolTransferLineStatus.Success)
        {
            return;
        }

        line.Status = success ? SchoolTransferLineStatus.Success : SchoolTransferLineStatus.Failed;
        line.FailureReason = success ? null : failureReason;

        // Settling the line as Success or Failed removes it from the pending total whatever the
        // outcome, so a failed line returns its reserved amount to the available balance.
        if (success)
        {
            // The transfer fee (if any) is debited on the same line - one wallet entry per actual transfer, keyed off
            // this line's own Paystack reference, so a webhook redelivery can never drain the amount twice.
            await DebitWalletAsync(
                line.SchoolTransferRequest.SchoolId,
                line.SchoolTransferRequest.Kind == SchoolTransferRequestKind.PayrollDisbursement
                    ? WalletEntryReason.PayrollDisbursement
                    : WalletEntryReason.WalletWithdrawal,
                referenceId: line.Id,
                amountMinor: line.AmountMinor + line.FeeMinor,
                idempotencyKey: $"paystack-transfer:{line.PaystackReference}",
                description: line.FeeMinor > 0
                    ? $"{line.Description} (includes GHS {Money.ToMajor(line.FeeMinor):0.00} transfer fee)"
                    : line.Description,
                cancellationToken: cancellationToken);

            // Only payroll lines carry a PayslipLineId; withdrawal lines skip this block.
            if (line.PayslipLineId is { } payslipLineId)
            {
                var payslipLine = await _db.PayslipLines
                    .Include(l => l.PayrollRun)
                    .FirstOrDefaultAsync(l => l.Id == payslipLineId, cancellationToken);
                if (payslipLine is not null)
                {
                    payslipLine.DisbursementStatus = PayslipDisbursementStatus.Success;
                    payslipLine.DisbursementFailureReason = null;
                    payslipLine.PaymentMethod = PayslipPaymentMethod.PaystackTransfer;
                    payslipLine.PaidAt = DateTimeOffset.UtcNow;
                    payslipLine.UpdatedAt = DateTimeOffset.UtcNow;

                    var run = payslipLine.PayrollRun;
                    // The current payslip line's PaidAt is not saved yet, so it is counted by ID.
                    // The run becomes Completed only when every other line of the run already has
                    // a PaidAt.
                    var allPaid = await _db.PayslipLines
                        .Where(l => l.PayrollRunId == run.Id)
                        .AllAsync(l => l.Id == payslipLine.Id || l.PaidAt != null, cancellationToken);
                    if (allPaid)
                    {
                        run.Status = PayrollRunStatus.Completed;
                        run.UpdatedAt = DateTimeOffset.UtcNow;
                    }
                }
            }
        }
        else if (line.PayslipLineId is { } failedPayslipLineId)
        {
            // On failure, the payslip line's disbursement is marked Failed but its PaidAt stays
            // unset, so it can be disbursed again.
            var payslipLine = await _db.PayslipLines.FirstOrDefaultAsync(l => l.Id == failedPayslipLineId, cancellationToken);
            if (payslipLine is not null)
            {
                payslipLine.DisbursementStatus = PayslipDisbursementStatus.Failed;
                payslipLine.DisbursementFailureReason = failureReason;
                payslipLine.UpdatedAt = DateTimeOffset.UtcNow;
            }
        }

        var request = line.SchoolTransferRequest;
        // The line being settled counts as resolved. The request's final status is set only once
        // no sibling line is still Pending.
        var allResolved = request.Lines.All(l => l.Id == line.Id || l.Status != SchoolTransferLineStatus.Pending);
        if (allResolved)
        {
            // Completed when every line succeeded, Failed when every line failed, and
            // PartiallyFailed for a mix.
            request.Status = request.Lines.All(l => l.Status == SchoolTransferLineStatus.Success)
                ? SchoolTransferRequestStatus.Completed
                : (request.Lines.All(l => l.Status == SchoolTransferLineStatus.Failed) ? SchoolTransferRequestStatus.Failed : SchoolTransferRequestStatus.PartiallyFailed);
        }

        // This single save commits the line, the wallet debit and entry, and the payslip and run
        // updates together.
        await _db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Sums amount plus fee for every Pending line of the school, across all request statuses. The
    /// nullable cast makes an empty set give null, which becomes 0. For example, lines of 5000+800
    /// and 2000+0 give 7800.
    /// </summary>
    public async Task<long> GetPendingOutgoingMinorAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        return await _db.SchoolTransferRequestLines
            .Where(l => l.Status == SchoolTransferLineStatus.Pending && l.SchoolTransferRequest.SchoolId == schoolId)
            .SumAsync(l => (long?)(l.AmountMinor + l.FeeMinor), cancellationToken) ?? 0;
    }

    /// <summary>
    /// Adds a debit entry and lowers the wallet balance but does not save; the caller's
    /// SaveChangesAsync commits both. If an entry with the same idempotency key already exists, it
    /// returns without change.
    /// </summary>
    private async Task DebitWalletAsync(
        Guid schoolId,
        WalletEntryReason reason,
        Guid referenceId,
        long amountMinor,
        string idempotencyKey,
        string description,
        CancellationToken cancellationToken)
    {
        // Only entries already saved to the database are seen here, which is why the key is built
        // from the transfer's unique reference.
        var alreadyPosted = await _db.SchoolWalletEntries.AnyAsync(e => e.IdempotencyKey == idempotencyKey, cancellationToken);
        if (alreadyPosted)
        {
            return;
        }

        // A missing wallet is created on the spot so the debit always has a balance to post
        // against.
        var wallet = await _db.SchoolWallets.FirstOrDefaultAsync(w => w.SchoolId == schoolId, cancellationToken);
        if (wallet is null)
        {
            wallet = new SchoolWallet { SchoolId = schoolId };
            _db.SchoolWallets.Add(wallet);
        }

        // The balance is lowered with no floor, and BalanceAfterMinor records the result right
        // after this debit.
        wallet.BalanceMinor -= amountMinor;
        wallet.LastEntryAt = DateTimeOffset.UtcNow;

        _db.SchoolWalletEntries.Add(new SchoolWalletEntry
        {
            SchoolId = schoolId,
            Direction = WalletEntryDirection.Debit,
            Reason = reason,
            AmountMinor = amountMinor,
            BalanceAfterMinor = wallet.BalanceMinor,
            ReferenceId = referenceId,
            IdempotencyKey = idempotencyKey,
            Description = description,
        });
    }

    /// <summary>
    /// Re-reads the request without tracking, including lines and school, so the DTO reflects what
    /// was saved and carries the school name.
    /// </summary>
    private async Task<SchoolTransferRequestDto> MapAsync(Guid requestId, CancellationToken cancellationToken)
    {
        var request = await _db.SchoolTransferRequests.AsNoTracking()
            .Include(r => r.Lines)
            .Include(r => r.School)
            .FirstAsync(r => r.Id == requestId, cancellationToken);

        return ToDto(request, request.School.Name);
    }

    /// <summary>
    /// Converts the total to major units and uses the line count instead of line details;
    /// schoolName is passed in because some callers have no school loaded.
    /// </summary>
    private static SchoolTransferRequestDto ToDto(SchoolTransferRequest r, string? schoolName) => new()
    {
        Id = r.Id,
        SchoolId = r.SchoolId,
        SchoolName = schoolName,
        Kind = r.Kind.ToString(),
        Status = r.Status.ToString(),
        TotalAmountMajor = Money.ToMajor(r.TotalAmountMinor),
        LineCount = r.Lines.Count,
        RequestedByActor = r.RequestedByActor,
        ExecutedByPlatformAdminActor = r.ExecutedByPlatformAdminActor,
        ExecutedAt = r.ExecutedAt,
        ExecutionNote = r.ExecutionNote,
        CancelledReason = r.CancelledReason,
        CreatedAt = r.CreatedAt,
    };
}
