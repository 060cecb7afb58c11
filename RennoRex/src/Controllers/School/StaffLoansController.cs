/*
 * Handles staff loans within a school's payroll: paged listing with an optional status filter,
 * lookup by id, issuing a loan, changing its status and recording repayments. The class-level
 * RequireFeature(SchoolFeature.Payroll) applies to every action alongside the per-action
 * permission. Reads need payroll.view and writes need payroll.manage. Each action checks school
 * access first and short-circuits on a non-null result.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Payroll;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/payroll/loans")]
[RequireFeature(SchoolFeature.Payroll)]
public class StaffLoansController : SchoolScopedControllerBase
{
    private readonly IStaffLoanService _loans;

    public StaffLoansController(IStaffLoanService loans)
    {
        _loans = loans;
    }

    [HttpGet]
    [HasPermission("payroll.view")]
    public async Task<IActionResult> GetAll(
        Guid schoolId,
        [FromQuery] int page,
        [FromQuery] int pageSize,
        [FromQuery] string? status,
        CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        // A missing page or pageSize binds to 0 and becomes 1 or 20; status is passed as the raw
        // query string and is null when absent.
        var result = await _loans.GetAllAsync(schoolId, page == 0 ? 1 : page, pageSize == 0 ? 20 : pageSize, status, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{loanId:guid}")]
    [HasPermission("payroll.view")]
    public async Task<IActionResult> GetById(Guid schoolId, Guid loanId, CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        var result = await _loans.GetByIdAsync(schoolId, loanId, cancellationToken);
        // A failed lookup becomes 404, while the write actions below map failures to 400 instead.
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpPost]
    [HasPermission("payroll.manage")]
    public async Task<IActionResult> Issue(Guid schoolId, IssueStaffLoanRequest request, CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        // CurrentActor from the base class goes to the service with the request. RecordRepayment
        // passes it too, but UpdateStatus does not.
        var result = await _loans.IssueAsync(schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPut("{loanId:guid}/status")]
    [HasPermission("payroll.manage")]
    public async Task<IActionResult> UpdateStatus(Guid schoolId, Guid loanId, UpdateStaffLoanStatusRequest request, CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        // Only the school and loan ids from the route and the request body reach the service here.
        var result = await _loans.UpdateStatusAsync(schoolId, loanId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{loanId:guid}/repayments")]
    [HasPermission("payroll.manage")]
    public async Task<IActionResult> RecordRepayment(Guid schoolId, Guid loanId, RecordLoanRepaymentRequest request, CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        // Both route ids and the body reach the service, and a failed result comes back as 400
        // with the error list.
        var result = await _loans.RecordRepaymentAsync(schoolId, loanId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }
}
