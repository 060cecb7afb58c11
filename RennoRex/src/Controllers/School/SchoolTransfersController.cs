/*
 * Lists a school's transfer history and creates wallet withdrawal and payroll disbursement
 * requests. Each action checks school access and payments.manage or payroll.disburse, then calls
 * ISchoolTransferService. The two creating actions pass CurrentActor so the service knows who made
 * the request. Failures come back as 400 with the service's error list.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Common;
using RalleTo.Application.Payments;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/transfers")]
public class SchoolTransfersController : SchoolScopedControllerBase
{
    /// <summary>
    /// Single service behind history, withdrawals and payroll disbursements.
    /// </summary>
    private readonly ISchoolTransferService _transfers;

    public SchoolTransfersController(ISchoolTransferService transfers)
    {
        _transfers = transfers;
    }

    /// <summary>
    /// This school's own transfer history. Requires payments.manage.
    /// </summary>
    [HttpGet]
    [HasPermission("payments.manage")]
    public async Task<IActionResult> GetHistory(
        Guid schoolId,
        [FromQuery] int page,
        [FromQuery] int pageSize,
        CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;

        // A missing int query binds to 0, so 0 means "not given": page=0&pageSize=0 becomes page 1
        // of 20. Negative values are not mapped and pass through as sent.
        var paged = await _transfers.GetSchoolRequestsAsync(
            schoolId, page == 0 ? 1 : page, pageSize == 0 ? 20 : pageSize, cancellationToken);
        return Ok(paged);
    }

    [HttpPost("withdraw")]
    [HasPermission("payments.manage")]
    public async Task<IActionResult> Withdraw(
        Guid schoolId,
        CreateWalletWithdrawalRequest request,
        CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;

        // CurrentActor comes from the base controller and ties the withdrawal to the calling user.
        var result = await _transfers.CreateWalletWithdrawalRequestAsync(
            schoolId, request, CurrentActor, cancellationToken);

        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { errors = result.Errors });
    }

    /// <summary>
    /// Only this action needs the Payroll feature, so it carries RequireFeature itself instead of
    /// the class.
    /// </summary>
    [HttpPost("payroll-runs/{runId:guid}")]
    [RequireFeature(SchoolFeature.Payroll)]
    [HasPermission("payroll.disburse")]
    public async Task<IActionResult> RequestPayrollDisbursement(
        Guid schoolId,
        Guid runId,
        [FromBody] RequestPayrollDisbursementRequest request,
        CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;

        // Both a missing body and a body without LineIds send null to the service; what null
        // selects is decided there.
        var result = await _transfers.CreatePayrollDisbursementRequestAsync(
            schoolId, runId, CurrentActor, request?.LineIds, cancellationToken);

        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { errors = result.Errors });
    }
}

/// <summary>
/// Optional body for the payroll disbursement action.
/// </summary>
public record RequestPayrollDisbursementRequest
{
    /// <summary>
    /// Ids of payroll run lines to disburse; it may be left null.
    /// </summary>
    public IReadOnlyCollection<Guid>? LineIds { get; init; }
}
