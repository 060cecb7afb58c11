/*
 * Pays net salaries for an Approved payroll run through the finance service's mobile-money or bank
 * transfers, either one payslip line at a time or by sweeping every unpaid line. Both entry points
 * load the run and its lines scoped to the school and check each line against the same guard. They
 * then hand the line to a shared sender, which picks the transfer kind from the line's payout
 * channel snapshot. A notification email and an activity log entry follow only when at least one
 * send succeeds. PaidAt and DisbursementStatus are only read in this class, never written.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Application.Payments;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Payroll;

public class PayrollDisbursementService : IPayrollDisbursementService
{
    private readonly IApplicationDbContext _db;
    private readonly IHubtelFinanceService _finance;
    private readonly IPayrollNotificationService _notifications;
    private readonly IActivityLogger _activity;

    public PayrollDisbursementService(
        IApplicationDbContext db,
        IHubtelFinanceService finance,
        IPayrollNotificationService notifications,
        IActivityLogger activity)
    {
        _db = db;
        _finance = finance;
        _notifications = notifications;
        _activity = activity;
    }

    /// <summary>
    /// Checks run existence, Approved status, line membership and the line guard in that order, and
    /// returns the first failure before any transfer is attempted.
    /// </summary>
    public async Task<Result> SendLineAsync(Guid schoolId, Guid runId, Guid lineId, string? actor, CancellationToken cancellationToken = default)
    {
        var run = await _db.PayrollRuns.Include(r => r.Lines)
            .FirstOrDefaultAsync(r => r.Id == runId && r.SchoolId == schoolId, cancellationToken);
        if (run is null)
        {
            return Result.Failure("Payroll run not found.");
        }
        if (run.Status != PayrollRunStatus.Approved)
        {
            return Result.Failure("Only an Approved run can be disbursed.");
        }
        var line = run.Lines.FirstOrDefault(l => l.Id == lineId);
        if (line is null)
        {
            return Result.Failure("Payslip line not found.");
        }

        var guardError = ValidateLineForDisbursement(line);
        if (guardError is not null)
        {
            return Result.Failure(guardError);
        }

        var result = await SendOneLineAsync(schoolId, line, actor, cancellationToken);
        if (result.Succeeded)
        {
            // Runs only on success, with a staff count of 1 and this line's net pay as the total.
            await _notifications.NotifyPaymentMadeAsync(schoolId, PeriodLabel(run), 1, Money.ToMajor(line.NetPayMinor), cancellationToken);
            await _activity.LogAsync(schoolId, actor, "payroll_payment.sent", $"sent a payroll payment of GHS {Money.ToMajor(line.NetPayMinor):0.00} to {line.StaffNameSnapshot}", cancellationToken: cancellationToken);
        }
        return result;
    }

    /// <summary>
    /// Sends each eligible unpaid line in turn and keeps going after a failed send, collecting that
    /// send's errors instead of stopping.
    /// </summary>
    public async Task<DisburseRunResultDto> DisburseRunAsync(Guid schoolId, Guid runId, string? actor, CancellationToken cancellationToken = default)
    {
        var run = await _db.PayrollRuns.Include(r => r.Lines)
            .FirstOrDefaultAsync(r => r.Id == runId && r.SchoolId == schoolId, cancellationToken);
        // A missing run and a non-Approved run get the same single error with zero counts, whereas
        // SendLineAsync reports them separately.
        if (run is null || run.Status != PayrollRunStatus.Approved)
        {
            return new DisburseRunResultDto { Errors = new() { "Payroll run not found or not Approved." } };
        }

        var sent = 0;
        var skipped = 0;
        long sentTotalMinor = 0;
        var errors = new List<string>();

        // Lines already paid are filtered out here, so they count as neither sent nor skipped.
        foreach (var line in run.Lines.Where(l => l.PaidAt is null))
        {
            // Lines already in progress or failing the guard count as skipped but add no message
            // to Errors; only failed sends add errors.
            if (line.DisbursementStatus == PayslipDisbursementStatus.Pending || ValidateLineForDisbursement(line) is not null)
            {
                skipped++;
                continue;
            }
            var result = await SendOneLineAsync(schoolId, line, actor, cancellationToken);
            if (result.Succeeded)
            {
                sent++;
                sentTotalMinor += line.NetPayMinor;
            }
            else
            {
                skipped++;
                errors.AddRange(result.Errors);
            }
        }

        // A sweep that sends nothing triggers no email or log. The total is summed in minor units
        // over the successful lines only and converted to major once.
        if (sent > 0)
        {
            var totalMajor = Money.ToMajor(sentTotalMinor);
            await _notifications.NotifyPaymentMadeAsync(schoolId, PeriodLabel(run), sent, totalMajor, cancellationToken);
            await _activity.LogAsync(schoolId, actor, "payroll_payment.sent", $"sent a payroll payment of GHS {totalMajor:0.00} to {sent} staff member{(sent == 1 ? "" : "s")} for {PeriodLabel(run)}", cancellationToken: cancellationToken);
        }

        return new DisburseRunResultDto { Sent = sent, Skipped = skipped, Errors = errors };
    }

    /// <summary>
    /// For Month 3 this gives the current culture's name for March followed by the four-digit year.
    /// A Month outside 1 to 12 makes the DateOnly constructor throw.
    /// </summary>
    private static string PeriodLabel(PayrollRun run) => new DateOnly(run.Year, run.Month, 1).ToString("MMMM yyyy");

    /// <summary>
    /// Returns null when the line may be sent, otherwise the message for the first rule it breaks.
    /// </summary>
    private static string? ValidateLineForDisbursement(PayslipLine line)
    {
        if (line.PaidAt != null)
        {
            return "This line is already paid.";
        }
        if (line.DisbursementStatus == PayslipDisbursementStatus.Pending)
        {
            return "A disbursement for this line is already in progress.";
        }
        // A MobileMoney line needs both network and number, and a BankAccount line needs both bank
        // code and account number. A blank field or any other channel leaves the line with no
        // payout account.
        bool hasMomo = line.PayoutChannelSnapshot == PayoutChannel.MobileMoney && !string.IsNullOrWhiteSpace(line.MomoNetworkSnapshot) && !string.IsNullOrWhiteSpace(line.MomoNumberSnapshot);
        bool hasBank = line.PayoutChannelSnapshot == PayoutChannel.BankAccount && !string.IsNullOrWhiteSpace(line.BankCodeSnapshot) && !string.IsNullOrWhiteSpace(line.BankAccountNumberSnapshot);
        if (!hasMomo && !hasBank)
        {
            return "This staff member has no payout account on file for this run.";
        }
        return null;
    }

    /// <summary>
    /// Callers run the guard first, so the snapshot fields this method reads are known to be set
    /// for the line's channel.
    /// </summary>
    private async Task<Result> SendOneLineAsync(Guid schoolId, PayslipLine line, string? actor, CancellationToken cancellationToken)
    {
        // A line whose last attempt Failed is sent under a fresh random reference. Otherwise the
        // line id is used, formatted as 32 hex digits without hyphens, so repeated sends of such a
        // line carry the same reference.
        var clientReference = line.DisbursementStatus == PayslipDisbursementStatus.Failed ? Guid.NewGuid().ToString("N") : line.Id.ToString("N");
        var amountMajor = Money.ToMajor(line.NetPayMinor);
        var description = $"Salary - {line.StaffNameSnapshot}";
        // Any channel other than MobileMoney takes the bank branch. The guard has already limited
        // it to BankAccount with its fields set, which is what the null-forgiving operators lean
        // on.
        var result = line.PayoutChannelSnapshot == PayoutChannel.MobileMoney
            ? await _finance.SendMoneyAsync(
                schoolId,
                new SendMomoRequest
                {
                    RecipientName = line.ResolvedAccountNameSnapshot ?? line.StaffNameSnapshot,
                    RecipientMsisdn = line.MomoNumberSnapshot!,
                    Channel = line.MomoNetworkSnapshot!,
                    AmountMajor = amountMajor,
                    Description = description
                },
                actor,
                actorName: null,
                payslipLineId: line.Id,
                clientReference: clientReference,
                cancellationToken: cancellationToken)
            : await _finance.SendToBankAsync(
                schoolId,
                new SendToBankTransferRequest
                {
                    BankCode = line.BankCodeSnapshot!,
                    BankAccountNumber = line.BankAccountNumberSnapshot!,
                    BankAccountName = line.ResolvedAccountNameSnapshot,
                    AmountMajor = amountMajor,
                    Description = description
                },
                actor,
                actorName: null,
                payslipLineId: line.Id,
                clientReference: clientReference,
                cancellationToken: cancellationToken);
        // Only success and the error list are kept from the finance result.
        return result.Succeeded ? Result.Success() : Result.Failure(result.Errors);
    }
}
