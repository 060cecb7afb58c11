/*
 * Manages a school's monthly payroll runs from draft through approval to completion, and produces
 * payslip PDFs and a bank upload CSV for them. Creating or recalculating a draft resolves the
 * effective statutory rates, builds one payslip line per staff payroll profile with auto-deduct
 * loan instalments added as deductions, and sums the lines onto the run. Approval freezes the run
 * and turns those loan deductions into repayment records against the live loan balances. Marking
 * lines paid moves the run to Completed once every line has a payment time, and queues payslip
 * delivery through the Hangfire client after the save. Runs and lines are looked up together with
 * the school id, and amounts stay in minor units until mapped to DTOs.
 */
using System.Text.Json;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using EvvoRix.Reports;
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Payroll;

/// <summary>
/// For a missing run, line or school, or a disallowed status, each public method returns a Result
/// failure with a message. The four dependencies other than db are used only in MarkLinePaidAsync,
/// GeneratePayslipAsync, GenerateBankUploadCsvAsync and ResendPayslipNotificationAsync.
/// </summary>
public class PayrollRunService(IApplicationDbContext db, IPayrollNotificationService notifications, IActivityLogger activity, IFileProxyService files, IBackgroundJobClient backgroundJobs) : IPayrollRunService
{
    /// <summary>Lifetime of the signed download URL for generated payroll files — short-lived on purpose.</summary>
    private static readonly TimeSpan PayslipLinkLifetime = TimeSpan.FromMinutes(20);

    public async Task<PagedResult<PayrollRunListItemDto>> GetAllAsync(Guid schoolId, int page, int pageSize, CancellationToken cancellationToken = default)
    {
        // Out-of-range paging input is clamped rather than rejected: page 0 becomes 1 and a
        // pageSize of 500 becomes 100, so page 3 with size 20 skips the first 40 runs.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        var query = db.PayrollRuns.AsNoTracking()
            .Where(r => r.SchoolId == schoolId);

        // Counted on the filtered query before Skip/Take, so the total covers all of the school's
        // runs, not just the returned page.
        var totalCount = await query.CountAsync(cancellationToken);

        // Newest period first, ordered by year and then month; StaffCount comes from Lines.Count
        // inside the projection, so the lines themselves are not included.
        var items = await query
            .OrderByDescending(r => r.Year)
            .ThenByDescending(r => r.Month)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(r => new PayrollRunListItemDto
            {
                Id = r.Id,
                Year = r.Year,
                Month = r.Month,
                PayDate = r.PayDate,
                Status = r.Status.ToString(),
                StaffCount = r.Lines.Count,
                GrossTotalMajor = Money.ToMajor(r.GrossTotalMinor),
                NetTotalMajor = Money.ToMajor(r.NetTotalMinor),
                CreatedAt = r.CreatedAt
            })
            .ToListAsync(cancellationToken);

        return new PagedResult<PayrollRunListItemDto>
        {
            Items = items,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }

    public async Task<Result<PayrollRunDto>> GetByIdAsync(Guid schoolId, Guid runId, CancellationToken cancellationToken = default)
    {
        // Read-only load with lines included because Map reads every line; matching on both ids
        // makes another school's run report as not found.
        var run = await db.PayrollRuns.AsNoTracking()
            .Include(r => r.Lines)
            .FirstOrDefaultAsync(r => r.Id == runId && r.SchoolId == schoolId, cancellationToken);

        if (run is null)
        {
            return Result<PayrollRunDto>.Failure("Payroll run not found.");
        }

        return Result<PayrollRunDto>.Success(Map(run));
    }

    public async Task<Result<PayrollRunDto>> CreateDraftAsync(Guid schoolId, CreatePayrollRunRequest request, string? actor, CancellationToken cancellationToken = default)
    {
        // Only the month is validated here; later code builds DateOnly(year, month, 1) from these
        // values.
        if (request.Month is < 1 or > 12)
        {
            return Result<PayrollRunDto>.Failure("Month must be between 1 and 12.");
        }

        // One run per school, year and month: a second run for the same period is refused whatever
        // the first run's status is.
        var exists = await db.PayrollRuns.AnyAsync(
            r => r.SchoolId == schoolId && r.Year == request.Year && r.Month == request.Month,
            cancellationToken);

        if (exists)
        {
            return Result<PayrollRunDto>.Failure("A payroll run already exists for this period.");
        }

        // Rates are resolved once and passed to every line, so all lines of the run use the same
        // table.
        var rates = await GetEffectiveRatesAsync(schoolId, request.Year, request.Month, cancellationToken);
        if (rates is null)
        {
            return Result<PayrollRunDto>.Failure("No statutory rate table is effective for this period yet. Contact Renvovex to have one added.");
        }

        var run = new PayrollRun
        {
            SchoolId = schoolId,
            Year = request.Year,
            Month = request.Month,
            PayDate = request.PayDate,
            Status = PayrollRunStatus.Draft,
            CreatedBy = actor
        };

        // A school with no payroll profiles still gets a saved run with zero lines and zero
        // totals; ApproveAsync is what refuses such a run.
        run.Lines = await BuildLinesAsync(schoolId, rates, cancellationToken);
        // Must follow the line assignment, since ApplyTotals sums run.Lines.
        ApplyTotals(run);

        db.PayrollRuns.Add(run);
        await db.SaveChangesAsync(cancellationToken);

        return Result<PayrollRunDto>.Success(Map(run));
    }

    public async Task<Result<PayrollRunDto>> RecalculateAsync(Guid schoolId, Guid runId, CancellationToken cancellationToken = default)
    {
        // Tracked load, because the lines are removed and the run updated through this context.
        var run = await db.PayrollRuns
            .Include(r => r.Lines)
            .FirstOrDefaultAsync(r => r.Id == runId && r.SchoolId == schoolId, cancellationToken);

        if (run is null)
        {
            return Result<PayrollRunDto>.Failure("Payroll run not found.");
        }

        // Approved and Completed runs are frozen, since their lines may already have loan
        // repayments recorded and payments marked against them.
        if (run.Status != PayrollRunStatus.Draft)
        {
            return Result<PayrollRunDto>.Failure("Only a Draft run can be recalculated.");
        }

        var rates = await GetEffectiveRatesAsync(schoolId, run.Year, run.Month, cancellationToken);
        if (rates is null)
        {
            return Result<PayrollRunDto>.Failure("No statutory rate table is effective for this period yet. Contact Renvovex to have one added.");
        }

        // Old lines are deleted and a fresh set is built from the current profiles, loans and
        // rates, so edits made since the last build are picked up. Loan balances are untouched
        // here; only approval records repayments, so recalculating a draft any number of times
        // deducts nothing.
        db.PayslipLines.RemoveRange(run.Lines);
        run.Lines = await BuildLinesAsync(schoolId, rates, cancellationToken);
        db.PayslipLines.AddRange(run.Lines);
        ApplyTotals(run);
        run.UpdatedAt = DateTimeOffset.UtcNow;

        await db.SaveChangesAsync(cancellationToken);
        return Result<PayrollRunDto>.Success(Map(run));
    }

    public async Task<Result<PayrollRunDto>> ApproveAsync(Guid schoolId, Guid runId, string? actor, CancellationToken cancellationToken = default)
    {
        // Tracked load so that the status change and the loan updates made below are persisted by
        // the save.
        var run = await db.PayrollRuns
            .Include(r => r.Lines)
            .FirstOrDefaultAsync(r => r.Id == runId && r.SchoolId == schoolId, cancellationToken);

        if (run is null)
        {
            return Result<PayrollRunDto>.Failure("Payroll run not found.");
        }

        if (run.Status != PayrollRunStatus.Draft)
        {
            return Result<PayrollRunDto>.Failure("Only a Draft run can be approved.");
        }

        // An empty run cannot be approved; it stays Draft until a profile exists and the run is
        // recalculated.
        if (run.Lines.Count == 0)
        {
            return Result<PayrollRunDto>.Failure("This run has no payslip lines. Set up at least one staff member's payroll profile first.");
        }

        run.Status = PayrollRunStatus.Approved;
        run.ApprovedBy = actor;
        run.ApprovedAt = DateTimeOffset.UtcNow;
        run.UpdatedAt = DateTimeOffset.UtcNow;

        // Repayments are staged before the single SaveChangesAsync below, so the status change,
        // loan balance changes and new repayment rows are all written by that one save.
        await ApplyLoanRepaymentsAsync(run, actor, cancellationToken);

        await db.SaveChangesAsync(cancellationToken);
        return Result<PayrollRunDto>.Success(Map(run));
    }

    /// <summary>
    /// Records a <see cref="StaffLoanRepayment"/> and reduces the balance for each auto-deducted
    /// installment on an approved run's lines — driven by payroll itself rather than by someone
    /// reporting it separately.
    /// </summary>
    private async Task ApplyLoanRepaymentsAsync(PayrollRun run, string? actor, CancellationToken cancellationToken)
    {
        // Gathers the distinct loan ids referenced by any line's stored deductions so that all the
        // loans load in one query; deductions without a StaffLoanId are ordinary profile
        // deductions and are ignored.
        var loanIds = run.Lines
            .SelectMany(l => DeserializeLineItemsMinor(l.DeductionsJson))
            .Where(d => d.StaffLoanId.HasValue)
            .Select(d => d.StaffLoanId!.Value)
            .Distinct()
            .ToList();

        if (loanIds.Count == 0)
        {
            return;
        }

        // Tracked query, so the balance and status changes below are saved by ApproveAsync; a
        // referenced loan that no longer exists is absent from the dictionary and skipped.
        var loans = await db.StaffLoans.Where(l => loanIds.Contains(l.Id))
            .ToDictionaryAsync(l => l.Id, cancellationToken);

        // The dictionary holds one loan object per id, so when several deductions point at the
        // same loan, each one reduces the balance left by the previous one.
        foreach (var line in run.Lines)
        {
            foreach (var deduction in DeserializeLineItemsMinor(line.DeductionsJson))
            {
                if (deduction.StaffLoanId is not { } loanId || !loans.TryGetValue(loanId, out var loan))
                {
                    continue;
                }

                // Capped at whatever's actually left — a final partial instalment is fine.
                var recordedMinor = Math.Min(deduction.AmountMinor, loan.RemainingBalanceMinor);
                // Example: a 5000 deduction against a loan with 3000 left records a repayment of
                // 3000, leaves a balance of 0 and marks the loan Completed.
                loan.RemainingBalanceMinor -= recordedMinor;
                loan.UpdatedAt = DateTimeOffset.UtcNow;

                if (loan.RemainingBalanceMinor <= 0)
                {
                    loan.RemainingBalanceMinor = 0;
                    loan.Status = StaffLoanStatus.Completed;
                }

                // Each repayment row carries the payslip line id, linking it back to the run line
                // whose deduction produced it.
                db.StaffLoanRepayments.Add(new StaffLoanRepayment
                {
                    StaffLoanId = loanId,
                    AmountMinor = recordedMinor,
                    Source = LoanRepaymentSource.PayrollDeduction,
                    RecordedByActor = actor,
                    PayslipLineId = line.Id,
                });
            }
        }
    }

    public async Task<Result<PayrollRunDto>> MarkLinePaidAsync(Guid schoolId, Guid runId, Guid lineId, MarkPayslipLinePaidRequest request, string? actor, CancellationToken cancellationToken = default)
    {
        // Tracked load because the line's payment fields and possibly the run status are changed
        // and saved.
        var run = await db.PayrollRuns
            .Include(r => r.Lines)
            .FirstOrDefaultAsync(r => r.Id == runId && r.SchoolId == schoolId, cancellationToken);

        if (run is null)
        {
            return Result<PayrollRunDto>.Failure("Payroll run not found.");
        }

        // Draft runs are refused, and so are Completed ones, so once the last line is paid no
        // further marks are accepted.
        if (run.Status != PayrollRunStatus.Approved)
        {
            return Result<PayrollRunDto>.Failure("Only an Approved run's lines can be marked paid.");
        }

        // Looked up only among this run's lines, so a line id belonging to another run reports as
        // not found.
        var line = run.Lines.FirstOrDefault(l => l.Id == lineId);
        if (line is null)
        {
            return Result<PayrollRunDto>.Failure("Payslip line not found.");
        }

        line.PaymentMethod = request.PaymentMethod;
        line.PaidAt = DateTimeOffset.UtcNow;
        line.UpdatedAt = DateTimeOffset.UtcNow;

        // Once every line in the run has been paid, the run itself is complete.
        var allPaid = run.Lines.All(l => l.PaidAt != null);
        // With a single-line run, the first mark completes the run.
        if (allPaid)
        {
            run.Status = PayrollRunStatus.Completed;
            run.UpdatedAt = DateTimeOffset.UtcNow;
        }

        // Saved before the notification, activity log and background job below, so those happen
        // only for a payment that was stored.
        await db.SaveChangesAsync(cancellationToken);

        // Month name and four-digit year in the current culture, reused in both the notification
        // and the activity text.
        var heading = new DateOnly(run.Year, run.Month, 1).ToString("MMMM yyyy");
        // Reported per line: staffCount is always 1 and the total is this line's net pay, not the
        // run's total.
        await notifications.NotifyPaymentMadeAsync(
            schoolId,
            heading,
            staffCount: 1,
            totalMajor: Money.ToMajor(line.NetPayMinor),
            cancellationToken);

        await activity.LogAsync(
            schoolId,
            actor,
            "payroll_payment.sent",
            $"marked {line.StaffNameSnapshot} paid ({request.PaymentMethod}) for {heading}",
            cancellationToken: cancellationToken);

        // Only enqueued once the DB write above has succeeded — payslip delivery is a consequence
        // of this confirming, not part of it (ResendPayslipNotificationAsync is the recovery path).
        backgroundJobs.Enqueue<IPayslipNotificationService>(s => s.SendPayslipAsync(schoolId, runId, lineId, CancellationToken.None));

        // The returned DTO reflects the whole run, including a status that may have just become
        // Completed.
        return Result<PayrollRunDto>.Success(Map(run));
    }

    public async Task<Result<FileDownloadDto>> GeneratePayslipAsync(Guid schoolId, Guid runId, Guid lineId, CancellationToken cancellationToken = default)
    {
        var run = await db.PayrollRuns.AsNoTracking().Include(r => r.Lines)
            .FirstOrDefaultAsync(r => r.Id == runId && r.SchoolId == schoolId, cancellationToken);

        if (run is null)
        {
            return Result<FileDownloadDto>.Failure("Payroll run not found.");
        }

        // Any status other than Draft passes, so payslips remain available after the run is
        // Completed.
        if (run.Status == PayrollRunStatus.Draft)
        {
            return Result<FileDownloadDto>.Failure("A payslip is only available once the run is approved.");
        }

        var line = run.Lines.FirstOrDefault(l => l.Id == lineId);
        if (line is null)
        {
            return Result<FileDownloadDto>.Failure("Payslip line not found.");
        }

        // The school record feeds the logo and is passed with the run and line into the payslip
        // model.
        var school = await db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
        {
            return Result<FileDownloadDto>.Failure("School not found.");
        }

        // The logo is fetched through the file proxy from the school's stored URL and embedded as
        // bytes.
        var logoBytes = await files.DownloadAsync(school.LogoUrl, cancellationToken);
        // The stamp shows the day of generation, not the time.
        var generatedAt = $"Downloaded by school admin - {DateTimeOffset.UtcNow:dd MMM yyyy}";
        var model = PayslipModelFactory.Build(school, run, line, logoBytes, generatedAt);
        // A new PDF is built and uploaded on every call; nothing here reuses an earlier upload.
        var pdf = PayslipPdfBuilder.Build(model);

        var downloadUrl = await files.UploadAsync(schoolId, new MemoryStream(pdf), "payslips", "payslip.pdf", "application/pdf", PayslipLinkLifetime, cancellationToken);

        // ExpiresAt uses the same lifetime that was passed to UploadAsync for the link.
        return Result<FileDownloadDto>.Success(new FileDownloadDto
        {
            DownloadUrl = downloadUrl,
            ExpiresAt = DateTimeOffset.UtcNow.Add(PayslipLinkLifetime)
        });
    }

    public async Task<Result<FileDownloadDto>> GenerateBankUploadCsvAsync(Guid schoolId, Guid runId, CancellationToken cancellationToken = default)
    {
        var run = await db.PayrollRuns.AsNoTracking().Include(r => r.Lines)
            .FirstOrDefaultAsync(r => r.Id == runId && r.SchoolId == schoolId, cancellationToken);

        if (run is null)
        {
            return Result<FileDownloadDto>.Failure("Payroll run not found.");
        }

        if (run.Status == PayrollRunStatus.Draft)
        {
            return Result<FileDownloadDto>.Failure("A bank upload file is only available once the run is approved.");
        }

        // Used in every row's narration, so all rows of one file carry the same month.
        var heading = new DateOnly(run.Year, run.Month, 1).ToString("MMMM yyyy");
        // Only unpaid lines paid out by bank and having an account number go in the file, sorted
        // by staff name; lines marked paid drop out, so a file generated later lists only what is
        // still pending.
        var pending = run.Lines
            .Where(l => !l.PaidAt.HasValue && l.PayoutChannelSnapshot == PayoutChannel.BankAccount && !string.IsNullOrWhiteSpace(l.BankAccountNumberSnapshot))
            .OrderBy(l => l.StaffNameSnapshot)
            .ToList();

        // Also reached when every line is paid or every pending line uses mobile money.
        if (pending.Count == 0)
        {
            return Result<FileDownloadDto>.Failure("No unpaid lines with a bank account payout found on this run.");
        }

        var csv = new System.Text.StringBuilder();
        // Each row after the header has five fields in this same order.
        csv.AppendLine("Account Number,Account Name,Bank Code,Amount,Narration");
        foreach (var line in pending)
        {
            // Reads as "Salary", the month and year, a dash, then the staff name.
            var narration = $"Salary {heading} - {line.StaffNameSnapshot}";
            // Account name falls back to the staff name when no resolved name was stored, and a
            // missing bank code becomes an empty field; the amount is net pay in major units with
            // two decimals.
            csv.AppendLine(string.Join(",",
                CsvField(line.BankAccountNumberSnapshot!),
                CsvField(line.ResolvedAccountNameSnapshot ?? line.StaffNameSnapshot),
                CsvField(line.BankCodeSnapshot ?? ""),
                CsvField(Money.ToMajor(line.NetPayMinor).ToString("F2")),
                CsvField(narration)));
        }

        // A bank upload file contains full account numbers for the whole pending batch, so
        // it goes through the same signed, expiring URL mechanism as payslips.
        var bytes = System.Text.Encoding.UTF8.GetBytes(csv.ToString());
        // The file is uploaded with the same signed, expiring link lifetime that payslips use.
        var downloadUrl = await files.UploadAsync(schoolId, new MemoryStream(bytes), "payroll-bank-upload", "bank-upload.csv", "text/csv", PayslipLinkLifetime, cancellationToken);

        return Result<FileDownloadDto>.Success(new FileDownloadDto
        {
            DownloadUrl = downloadUrl,
            ExpiresAt = DateTimeOffset.UtcNow.Add(PayslipLinkLifetime)
        });
    }

    /// <summary>
    /// Quotes are doubled first, then the field is wrapped in quotes if it holds a comma, quote or
    /// newline. Example: a"b, c becomes "a""b, c", while 1234567890 is left unchanged.
    /// </summary>
    private static string CsvField(string value)
    {
        var escaped = value.Replace("\"", "\"\"");
        return escaped.Contains(',') || escaped.Contains('"') || escaped.Contains('\n')
            ? $"\"{escaped}\""
            : escaped;
    }

    public async Task<Result> ResendPayslipNotificationAsync(Guid schoolId, Guid runId, Guid lineId, CancellationToken cancellationToken = default)
    {
        // Found through the line and its run; the school check on the included run makes a line
        // from another school's run indistinguishable from a missing one.
        var line = await db.PayslipLines.AsNoTracking()
            .Include(l => l.PayrollRun)
            .FirstOrDefaultAsync(l => l.Id == lineId && l.PayrollRunId == runId, cancellationToken);

        if (line is null || line.PayrollRun.SchoolId != schoolId)
        {
            return Result.Failure("Payslip line not found.");
        }

        // Only paid lines can be resent; for a paid line, MarkLinePaidAsync already queued the
        // first delivery.
        if (!line.PaidAt.HasValue)
        {
            return Result.Failure("This line hasn't been paid yet.");
        }

        // Queues the same job that MarkLinePaidAsync queues; CancellationToken.None is passed
        // because the job runs after this request has ended.
        backgroundJobs.Enqueue<IPayslipNotificationService>(s => s.SendPayslipAsync(schoolId, runId, lineId, CancellationToken.None));
        return Result.Success();
    }

    private async Task<PayrollCalculator.EffectiveRates?> GetEffectiveRatesAsync(Guid schoolId, int year, int month, CancellationToken cancellationToken)
    {
        // A school-specific rate row wins for every period regardless of month; only when none
        // exists is the shared table chosen by date.
        var bespoke = await db.SchoolStatutoryRates.AsNoTracking()
            .FirstOrDefaultAsync(r => r.SchoolId == schoolId, cancellationToken);
        if (bespoke is not null)
        {
            return new PayrollCalculator.EffectiveRates(
                bespoke.SsnitEmployeeTier1RatePercent,
                bespoke.Tier2EmployeeRatePercent,
                bespoke.SsnitEmployerRatePercent,
                bespoke.PayeBandsJson);
        }

        // Periods are compared by their first day.
        var periodStart = new DateOnly(year, month, 1);

        // Picks the latest table whose EffectiveFrom falls on or before the first of the month, so
        // a table effective mid-month first applies to the next month's run. A period earlier than
        // every table gets null.
        var table = await db.StatutoryRateTables.AsNoTracking()
            .Where(r => r.EffectiveFrom <= periodStart)
            .OrderByDescending(r => r.EffectiveFrom)
            .FirstOrDefaultAsync(cancellationToken);

        return table is null
            ? null
            : new PayrollCalculator.EffectiveRates(
                table.SsnitEmployeeTier1RatePercent,
                table.Tier2EmployeeRatePercent,
                table.SsnitEmployerRatePercent,
                table.PayeBandsJson);
    }

    private async Task<List<PayslipLine>> BuildLinesAsync(Guid schoolId, PayrollCalculator.EffectiveRates rates, CancellationToken cancellationToken)
    {
        // Read untracked; each profile becomes one line, and a staff member without a profile gets
        // no line.
        var profiles = await db.StaffPayrollProfiles.AsNoTracking()
            .Include(p => p.Staff)
            .Where(p => p.SchoolId == schoolId)
            .ToListAsync(cancellationToken);

        // Active loans with auto-deduct selected, keyed by staff — these are layered onto each
        // line's own deductions list below, so the calculator sees ordinary deductions (still
        // capped against what's left on the loan, so the final instalment never overshoots).
        var autoDeductLoansByStaff = (await db.StaffLoans.AsNoTracking()
            .Where(l => l.SchoolId == schoolId && l.Status == StaffLoanStatus.Active && l.SettlementMode == LoanSettlementMode.AutoDeductFromPayroll)
            .ToListAsync(cancellationToken))
            .ToLookup(l => l.StaffId);

        var lines = new List<PayslipLine>();

        foreach (var profile in profiles)
        {
            // Missing or malformed JSON yields no items rather than an error.
            var allowances = DeserializeLineItemsMinor(profile.AllowancesJson);
            var deductions = DeserializeLineItemsMinor(profile.DeductionsJson);

            // ToLookup returns an empty sequence for staff with no such loans, so no key check is
            // needed.
            foreach (var loan in autoDeductLoansByStaff[profile.StaffId])
            {
                var installmentMinor = CalculateLoanInstallmentMinor(loan, profile.BasicSalaryMinor);
                // A zero instalment, as from a loan with nothing left or an unrecognised deduction
                // type, is not added.
                if (installmentMinor > 0)
                {
                    // The loan id travels with the deduction into DeductionsJson, which is how
                    // ApplyLoanRepaymentsAsync finds the loan at approval.
                    deductions.Add(new StoredLineItemMinor(
                        $"Loan repayment: {loan.Description}",
                        installmentMinor,
                        loan.Id));
                }
            }

            // The calculator sees only amounts; names and loan ids stay in the JSON stored on the
            // line.
            var result = PayrollCalculator.Calculate(
                profile.BasicSalaryMinor,
                allowances.Select(a => a.AmountMinor).ToList(),
                deductions.Select(d => d.AmountMinor).ToList(),
                rates);

            // AllowancesJson is copied as stored, or "[]" when null, while DeductionsJson is
            // re-serialized so that it includes the loan items added above.
            lines.Add(new PayslipLine
            {
                StaffId = profile.StaffId,
                StaffNameSnapshot = $"{profile.Staff.FirstName} {profile.Staff.LastName}".Trim(),
                EmployeeNumberSnapshot = profile.Staff.EmployeeNumber,
                BasicSalaryMinor = profile.BasicSalaryMinor,
                AllowancesJson = profile.AllowancesJson ?? "[]",
                DeductionsJson = JsonSerializer.Serialize(deductions),
                GrossMinor = result.GrossMinor,
                SsnitEmployeeTier1Minor = result.SsnitEmployeeTier1Minor,
                Tier2EmployeeMinor = result.Tier2EmployeeMinor,
                SsnitEmployerMinor = result.SsnitEmployerMinor,
                PayeMinor = result.PayeMinor,
                NetPayMinor = result.NetPayMinor,
                PayoutChannelSnapshot = profile.PayoutChannel,
                MomoNetworkSnapshot = profile.MomoNetwork,
                MomoNumberSnapshot = profile.MomoNumber,
                BankCodeSnapshot = profile.BankCode,
                BankAccountNumberSnapshot = profile.BankAccountNumber,
                ResolvedAccountNameSnapshot = profile.ResolvedAccountName
            });
        }

        return lines;
    }

    /// <summary>
    /// The amount an auto-deduct-from-payroll loan contributes for one pay period — a fixed
    /// amount or a percentage of basic salary, capped at what's left on the loan.
    /// </summary>
    private static long CalculateLoanInstallmentMinor(StaffLoan loan, long basicSalaryMinor)
    {
        // Example: a 10 percent loan on a basic of 250000 minor units gives 25000, and with 18000
        // left on the loan the instalment is 18000. Half units round away from zero.
        var baseMinor = loan.DeductionType switch
        {
            LoanDeductionType.FixedAmount => Money.ToMinor(loan.DeductionValue),
            LoanDeductionType.PercentageOfBasicSalary => (long)Math.Round(basicSalaryMinor * loan.DeductionValue / 100m, MidpointRounding.AwayFromZero),
            _ => 0
        };

        return Math.Min(baseMinor, loan.RemainingBalanceMinor);
    }

    /// <summary>
    /// Sums over the current Lines, so it must run after the lines are built or rebuilt; a run with
    /// no lines gets zero totals.
    /// </summary>
    private static void ApplyTotals(PayrollRun run)
    {
        run.GrossTotalMinor = run.Lines.Sum(l => l.GrossMinor);
        run.NetTotalMinor = run.Lines.Sum(l => l.NetPayMinor);
        run.SsnitEmployerTotalMinor = run.Lines.Sum(l => l.SsnitEmployerMinor);
        run.PayeTotalMinor = run.Lines.Sum(l => l.PayeMinor);
    }

    /// <summary>
    /// Element shape of the stored allowance and deduction JSON; BuildLinesAsync sets StaffLoanId
    /// on the loan instalment items it adds.
    /// </summary>
    private record StoredLineItemMinor(string Name, long AmountMinor, Guid? StaffLoanId = null);

    /// <summary>
    /// Null, blank or malformed input and a JSON null all give an empty list, so callers never get
    /// null or a parse exception.
    /// </summary>
    private static List<StoredLineItemMinor> DeserializeLineItemsMinor(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return [];
        }

        try
        {
            return JsonSerializer.Deserialize<List<StoredLineItemMinor>>(json) ?? [];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    private static List<PayrollLineItemDto> DeserializeLineItems(string? json)
    {
        // Same items as stored, with amounts converted to major units for the DTO and any loan id
        // carried through.
        return DeserializeLineItemsMinor(json)
            .Select(i => new PayrollLineItemDto { Name = i.Name, AmountMajor = Money.ToMajor(i.AmountMinor), StaffLoanId = i.StaffLoanId })
            .ToList();
    }

    /// <summary>
    /// Maps every line through the line overload, so the run must be loaded with its Lines.
    /// </summary>
    private static PayrollRunDto Map(PayrollRun r)
    {
        return new PayrollRunDto
        {
            Id = r.Id,
            Year = r.Year,
            Month = r.Month,
            PayDate = r.PayDate,
            Status = r.Status.ToString(),
            CreatedBy = r.CreatedBy,
            ApprovedBy = r.ApprovedBy,
            ApprovedAt = r.ApprovedAt,
            GrossTotalMajor = Money.ToMajor(r.GrossTotalMinor),
            NetTotalMajor = Money.ToMajor(r.NetTotalMinor),
            SsnitEmployerTotalMajor = Money.ToMajor(r.SsnitEmployerTotalMinor),
            PayeTotalMajor = Money.ToMajor(r.PayeTotalMinor),
            Lines = r.Lines.Select(l => Map(l)).ToList(),
            CreatedAt = r.CreatedAt,
            UpdatedAt = r.UpdatedAt
        };
    }

    private static PayslipLineDto Map(PayslipLine l)
    {
        // HasPayoutAccount is true for mobile money only with a number and for bank only with an
        // account number, and false for any other or missing channel.
        return new PayslipLineDto
        {
            Id = l.Id,
            StaffId = l.StaffId,
            StaffName = l.StaffNameSnapshot,
            EmployeeNumber = l.EmployeeNumberSnapshot,
            BasicSalaryMajor = Money.ToMajor(l.BasicSalaryMinor),
            Allowances = DeserializeLineItems(l.AllowancesJson),
            Deductions = DeserializeLineItems(l.DeductionsJson),
            GrossMajor = Money.ToMajor(l.GrossMinor),
            SsnitEmployeeTier1Major = Money.ToMajor(l.SsnitEmployeeTier1Minor),
            Tier2EmployeeMajor = Money.ToMajor(l.Tier2EmployeeMinor),
            SsnitEmployerMajor = Money.ToMajor(l.SsnitEmployerMinor),
            PayeMajor = Money.ToMajor(l.PayeMinor),
            NetPayMajor = Money.ToMajor(l.NetPayMinor),
            PaymentMethod = l.PaymentMethod?.ToString(),
            PaidAt = l.PaidAt,
            // Uses the payout details BuildLinesAsync snapshotted at run creation — never
            // re-read from the live StaffPayrollProfile, since that may have been edited since.
            HasPayoutAccount = l.PayoutChannelSnapshot == PayoutChannel.MobileMoney
                ? !string.IsNullOrWhiteSpace(l.MomoNumberSnapshot)
                : l.PayoutChannelSnapshot == PayoutChannel.BankAccount
                    && !string.IsNullOrWhiteSpace(l.BankAccountNumberSnapshot),
            PayoutChannel = l.PayoutChannelSnapshot?.ToString(),
            ResolvedAccountName = l.ResolvedAccountNameSnapshot,
            DisbursementStatus = l.DisbursementStatus.ToString(),
            DisbursementFailureReason = l.DisbursementFailureReason,
            PayslipSentAt = l.PayslipSentAt
        };
    }
}
