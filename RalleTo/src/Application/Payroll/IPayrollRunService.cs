using RalleTo.Application.Common;

namespace RalleTo.Application.Payroll;

/// <summary>Payroll run lifecycle — draft, recalculate, approve, and record payslip lines as paid.</summary>
public interface IPayrollRunService
{
    /// <summary>The payslip PDF for one line.</summary>
    Task<Result<FileDownloadDto>> GeneratePayslipAsync(Guid schoolId, Guid runId, Guid lineId, CancellationToken cancellationToken = default);

    /// <summary>The bank upload CSV for a run, as a file download.</summary>
    Task<Result<FileDownloadDto>> GenerateBankUploadCsvAsync(Guid schoolId, Guid runId, CancellationToken cancellationToken = default);

    /// <summary>Re-sends a line's payslip notification.</summary>
    Task<Result> ResendPayslipNotificationAsync(Guid schoolId, Guid runId, Guid lineId, CancellationToken cancellationToken = default);

    /// <summary>Runs for this school, paginated.</summary>
    Task<PagedResult<PayrollRunListItemDto>> GetAllAsync(Guid schoolId, int page, int pageSize, CancellationToken cancellationToken = default);
    /// <summary>
    /// Lifecycle order: CreateDraftAsync builds lines from payroll-eligible staff. RecalculateAsync
    /// recomputes them against current staff profiles. ApproveAsync locks line amounts.
    /// MarkLinePaidAsync then records each line as paid. Every call is scoped by schoolId, and all
    /// but listing and creation also take a runId.
    /// </summary>
    Task<Result<PayrollRunDto>> GetByIdAsync(Guid schoolId, Guid runId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a draft run for the school's payroll-eligible staff.
    /// </summary>
    Task<Result<PayrollRunDto>> CreateDraftAsync(Guid schoolId, CreatePayrollRunRequest request, string actor, CancellationToken cancellationToken = default);

    /// <summary>Recomputes the run's lines against current staff profiles.</summary>
    Task<Result<PayrollRunDto>> RecalculateAsync(Guid schoolId, Guid runId, CancellationToken cancellationToken = default);

    /// <summary>Approves the run, locking line amounts.</summary>
    Task<Result<PayrollRunDto>> ApproveAsync(Guid schoolId, Guid runId, string actor, CancellationToken cancellationToken = default);

    /// <summary>
    /// Marks one payslip line paid.
    /// </summary>
    Task<Result<PayrollRunDto>> MarkLinePaidAsync(Guid schoolId, Guid runId, Guid lineId, MarkPayslipLinePaidRequest request, string actor, CancellationToken cancellationToken = default);
}
