/*
 * Declares a school's staff-loan operations, all scoped by school id: paged listing, lookup,
 * issuing, status updates and recording repayments.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Payroll;

public interface IStaffLoanService
{
    /// <summary>
    /// Status is a nullable free string rather than an enum.
    /// </summary>
    Task<PagedResult<StaffLoanDto>> GetAllAsync(Guid schoolId, int page, int pageSize, string? status, CancellationToken cancellationToken = default);
    Task<Result<StaffLoanDto>> GetByIdAsync(Guid schoolId, Guid loanId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Issuing and recording a repayment take a required actor; status updates take none.
    /// </summary>
    Task<Result<StaffLoanDto>> IssueAsync(Guid schoolId, IssueStaffLoanRequest request, string actor, CancellationToken cancellationToken = default);
    Task<Result<StaffLoanDto>> UpdateStatusAsync(Guid schoolId, Guid loanId, UpdateStaffLoanStatusRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Records one repayment against a loan.
    /// </summary>
    Task<Result<StaffLoanDto>> RecordRepaymentAsync(Guid schoolId, Guid loanId, RecordLoanRepaymentRequest request, string actor, CancellationToken cancellationToken = default);
}
