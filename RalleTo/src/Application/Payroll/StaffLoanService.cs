/*
 * Manages loans to school staff: listing, fetching, issuing, changing status and recording manual
 * repayments. Amounts are kept in minor units and converted with Money at the edges. Each loan
 * lookup matches both the loan id and the school id, so a loan from another school reads as not
 * found. Write methods save first, then reload repayments without tracking and build the result
 * through the shared Map helper; issuing and repayment also write an activity log entry after the
 * save. The three validators repeat several of the range checks that the service methods apply
 * themselves.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Payroll;

public class StaffLoanService : IStaffLoanService
{
    private readonly IApplicationDbContext _db;
    private readonly Activity.IActivityLogger _activity;

    public StaffLoanService(IApplicationDbContext db, Activity.IActivityLogger activity)
    {
        _db = db;
        _activity = activity;
    }

    public async Task<PagedResult<StaffLoanDto>> GetAllAsync(Guid schoolId, int page, int pageSize, string? status, CancellationToken cancellationToken = default)
    {
        // Out-of-range paging is corrected rather than rejected: page 0 becomes 1, and pageSize
        // 500 becomes 100 while 0 becomes 1.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        var query = _db.StaffLoans.AsNoTracking().Include(l => l.Staff).Where(l => l.SchoolId == schoolId);
        // A status that does not parse as StaffLoanStatus is ignored rather than failing, so the
        // query then returns loans of every status.
        if (!string.IsNullOrWhiteSpace(status) && Enum.TryParse<StaffLoanStatus>(status, ignoreCase: true, out var parsed))
            query = query.Where(l => l.Status == parsed);

        // Counted before paging, so TotalCount covers every matching loan; with page 3 and
        // pageSize 20, the next line skips 40 of the newest-first rows.
        var totalCount = await query.CountAsync(cancellationToken);
        var items = await query.OrderByDescending(l => l.CreatedAt).Skip((page - 1) * pageSize).Take(pageSize).ToListAsync(cancellationToken);
        // List items are mapped with an empty repayment list; only single-loan results carry
        // repayment history.
        return new PagedResult<StaffLoanDto> { Items = items.Select(l => Map(l, [])).ToList(), Page = page, PageSize = pageSize, TotalCount = totalCount };
    }

    public async Task<Result<StaffLoanDto>> GetByIdAsync(Guid schoolId, Guid loanId, CancellationToken cancellationToken = default)
    {
        var loan = await _db.StaffLoans.AsNoTracking().Include(l => l.Staff).FirstOrDefaultAsync(l => l.Id == loanId && l.SchoolId == schoolId, cancellationToken);
        if (loan is null)
            return Result<StaffLoanDto>.Failure("Loan not found.");
        // Repayments are queried separately by loan id, newest first, after the school-scoped loan
        // check above has passed.
        var repayments = await _db.StaffLoanRepayments.AsNoTracking().Where(r => r.StaffLoanId == loanId).OrderByDescending(r => r.RepaidAt).ToListAsync(cancellationToken);
        return Result<StaffLoanDto>.Success(Map(loan, repayments));
    }

    public async Task<Result<StaffLoanDto>> IssueAsync(Guid schoolId, IssueStaffLoanRequest request, string actor, CancellationToken cancellationToken = default)
    {
        // Scoping the staff lookup by school stops a loan from being issued to staff of another
        // school.
        var staff = await _db.Staff.FirstOrDefaultAsync(s => s.Id == request.StaffId && s.SchoolId == schoolId, cancellationToken);
        if (staff is null)
            return Result<StaffLoanDto>.Failure("Staff member not found.");
        if (request.PrincipalAmountMajor <= 0)
            return Result<StaffLoanDto>.Failure("Principal amount must be greater than zero.");
        // A percentage must lie in (0, 100]: 100 is accepted and 0 is rejected, while a fixed
        // amount only has to be positive.
        if (request.DeductionType == LoanDeductionType.PercentageOfBasicSalary && (request.DeductionValue <= 0 || request.DeductionValue > 100))
            return Result<StaffLoanDto>.Failure("Percentage must be between 0 and 100.");
        if (request.DeductionType == LoanDeductionType.FixedAmount && request.DeductionValue <= 0)
            return Result<StaffLoanDto>.Failure("Fixed deduction amount must be greater than zero.");

        // The remaining balance starts equal to the principal and is only reduced by repayments.
        var principalMinor = Money.ToMinor(request.PrincipalAmountMajor);
        var loan = new StaffLoan
        {
            SchoolId = schoolId,
            StaffId = request.StaffId,
            Description = request.Description.Trim(),
            PrincipalAmountMinor = principalMinor,
            RemainingBalanceMinor = principalMinor,
            DeductionType = request.DeductionType,
            DeductionValue = request.DeductionValue,
            SettlementMode = request.SettlementMode,
            Status = StaffLoanStatus.Active,
            IssuedDate = request.IssuedDate,
            IssuedBy = actor,
        };
        _db.StaffLoans.Add(loan);
        await _db.SaveChangesAsync(cancellationToken);

        var staffName = $"{staff.FirstName} {staff.LastName}".Trim();
        // Logging happens after SaveChangesAsync, so a failure here leaves the loan already
        // stored.
        await _activity.LogAsync(schoolId, actor, "payroll_loan.issued", $"issued a GHS {Money.ToMajor(principalMinor):0.00} loan to {staffName}", cancellationToken: cancellationToken);
        // The loaded staff record is passed explicitly, so Map does not depend on loan.Staff being
        // populated on the new entity.
        return Result<StaffLoanDto>.Success(Map(loan, [], staff));
    }

    public async Task<Result<StaffLoanDto>> UpdateStatusAsync(Guid schoolId, Guid loanId, UpdateStaffLoanStatusRequest request, CancellationToken cancellationToken = default)
    {
        // Tracked query, so the status change below is picked up by SaveChangesAsync.
        var loan = await _db.StaffLoans.Include(l => l.Staff).FirstOrDefaultAsync(l => l.Id == loanId && l.SchoolId == schoolId, cancellationToken);
        if (loan is null)
            return Result<StaffLoanDto>.Failure("Loan not found.");
        // Completed is terminal here; any other status may be changed to any non-Completed status,
        // including back to Active.
        if (loan.Status == StaffLoanStatus.Completed)
            return Result<StaffLoanDto>.Failure("This loan is already fully repaid.");
        // Completed is reached only through RecordRepaymentAsync, when the balance reaches zero.
        if (request.Status == StaffLoanStatus.Completed)
            return Result<StaffLoanDto>.Failure("A loan can only reach Completed automatically, once its balance is fully repaid.");

        loan.Status = request.Status;
        loan.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        var repayments = await _db.StaffLoanRepayments.AsNoTracking().Where(r => r.StaffLoanId == loanId).OrderByDescending(r => r.RepaidAt).ToListAsync(cancellationToken);
        return Result<StaffLoanDto>.Success(Map(loan, repayments));
    }

    public async Task<Result<StaffLoanDto>> RecordRepaymentAsync(Guid schoolId, Guid loanId, RecordLoanRepaymentRequest request, string actor, CancellationToken cancellationToken = default)
    {
        var loan = await _db.StaffLoans.Include(l => l.Staff).FirstOrDefaultAsync(l => l.Id == loanId && l.SchoolId == schoolId, cancellationToken);
        if (loan is null)
            return Result<StaffLoanDto>.Failure("Loan not found.");
        if (loan.Status == StaffLoanStatus.Completed)
            return Result<StaffLoanDto>.Failure("This loan is already fully repaid.");
        if (request.AmountMajor <= 0)
            return Result<StaffLoanDto>.Failure("Repayment amount must be greater than zero.");

        // A repayment is capped at the remaining balance: with 300.00 left and 500.00 requested,
        // 300.00 is recorded and the balance drops to 0.
        var amountMinor = Math.Min(Money.ToMinor(request.AmountMajor), loan.RemainingBalanceMinor);
        loan.RemainingBalanceMinor -= amountMinor;
        loan.UpdatedAt = DateTimeOffset.UtcNow;
        // Reaching zero marks the loan Completed, which blocks further status changes and
        // repayments.
        if (loan.RemainingBalanceMinor <= 0)
        {
            loan.RemainingBalanceMinor = 0;
            loan.Status = StaffLoanStatus.Completed;
        }

        // RepaidAt is set to midnight UTC of the given date.
        _db.StaffLoanRepayments.Add(new StaffLoanRepayment
        {
            StaffLoanId = loanId,
            AmountMinor = amountMinor,
            RepaidAt = request.RepaidDate.ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc),
            Source = LoanRepaymentSource.ManualEntry,
            RecordedByActor = actor,
            Notes = string.IsNullOrWhiteSpace(request.Notes) ? null : request.Notes.Trim(),
        });
        // One save stores both the balance or status change and the new repayment row.
        await _db.SaveChangesAsync(cancellationToken);

        // Reloaded after the save, so the result includes the repayment just added.
        var repayments = await _db.StaffLoanRepayments.AsNoTracking().Where(r => r.StaffLoanId == loanId).OrderByDescending(r => r.RepaidAt).ToListAsync(cancellationToken);
        var staffName = $"{loan.Staff.FirstName} {loan.Staff.LastName}".Trim();
        await _activity.LogAsync(schoolId, actor, "payroll_loan_repayment.recorded", $"recorded a GHS {Money.ToMajor(amountMinor):0.00} repayment for {staffName}'s loan", cancellationToken: cancellationToken);
        return Result<StaffLoanDto>.Success(Map(loan, repayments));
    }

    /// <summary>
    /// Builds the response DTO with amounts in major units and enum values as their names;
    /// staffOverride takes precedence over the loan's Staff navigation.
    /// </summary>
    private static StaffLoanDto Map(StaffLoan loan, List<StaffLoanRepayment> repayments, Staff? staffOverride = null)
    {
        var staff = staffOverride ?? loan.Staff;
        return new StaffLoanDto
        {
            Id = loan.Id,
            StaffId = loan.StaffId,
            StaffName = $"{staff.FirstName} {staff.LastName}".Trim(),
            EmployeeNumber = staff.EmployeeNumber,
            Description = loan.Description,
            PrincipalAmountMajor = Money.ToMajor(loan.PrincipalAmountMinor),
            RemainingBalanceMajor = Money.ToMajor(loan.RemainingBalanceMinor),
            DeductionType = loan.DeductionType.ToString(),
            DeductionValue = loan.DeductionValue,
            SettlementMode = loan.SettlementMode.ToString(),
            Status = loan.Status.ToString(),
            IssuedDate = loan.IssuedDate,
            IssuedBy = loan.IssuedBy,
            Repayments = repayments.Select(r => new StaffLoanRepaymentDto
            {
                Id = r.Id,
                AmountMajor = Money.ToMajor(r.AmountMinor),
                RepaidAt = r.RepaidAt,
                Source = r.Source.ToString(),
                RecordedByActor = r.RecordedByActor,
                Notes = r.Notes,
                PayslipLineId = r.PayslipLineId,
            }).ToList(),
            CreatedAt = loan.CreatedAt,
        };
    }
}

/// <summary>
/// DeductionValue must be positive for every deduction type, while the upper limit of 100 applies
/// only to percentages.
/// </summary>
public class IssueStaffLoanRequestValidator : AbstractValidator<IssueStaffLoanRequest>
{
    public IssueStaffLoanRequestValidator()
    {
        RuleFor(x => x.StaffId).NotEmpty();
        RuleFor(x => x.Description).NotEmpty().MaximumLength(500);
        RuleFor(x => x.PrincipalAmountMajor).GreaterThan(0);
        RuleFor(x => x.DeductionType).IsInEnum();
        RuleFor(x => x.SettlementMode).IsInEnum();
        RuleFor(x => x.IssuedDate).NotEmpty();
        RuleFor(x => x.DeductionValue).GreaterThan(0);
        RuleFor(x => x.DeductionValue).LessThanOrEqualTo(100).When(x => x.DeductionType == LoanDeductionType.PercentageOfBasicSalary).WithMessage("Percentage must be between 0 and 100.");
    }
}

/// <summary>
/// Only checks that the status is a defined enum value; refusing a manual move to Completed is left
/// to UpdateStatusAsync.
/// </summary>
public class UpdateStaffLoanStatusRequestValidator : AbstractValidator<UpdateStaffLoanStatusRequest>
{
    public UpdateStaffLoanStatusRequestValidator()
    {
        RuleFor(x => x.Status).IsInEnum();
    }
}

/// <summary>
/// Notes may be null or blank; the service stores blank notes as null and trims the rest.
/// </summary>
public class RecordLoanRepaymentRequestValidator : AbstractValidator<RecordLoanRepaymentRequest>
{
    public RecordLoanRepaymentRequestValidator()
    {
        RuleFor(x => x.AmountMajor).GreaterThan(0);
        RuleFor(x => x.RepaidDate).NotEmpty();
        RuleFor(x => x.Notes).MaximumLength(500);
    }
}
