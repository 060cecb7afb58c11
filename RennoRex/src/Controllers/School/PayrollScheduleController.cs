/*
 * Exposes a school's payroll schedule settings over HTTP. Reading and upserting the schedule go
 * straight to the schedule settings service. Turning auto-disbursement on or off takes two calls.
 * A client first posts to auto-disburse/request-code, which asks the confirmation service to issue
 * a code for the ToggleAutoDisburse action. It then posts that code to auto-disburse, where the
 * code is verified before the schedule service changes the setting. Every action runs the school
 * access check first and returns any denial unchanged.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Payroll;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.School;

/// <summary>
/// The feature requirement on the class applies to every action here, on top of each action's own
/// permission.
/// </summary>
[Route("school/{schoolId:guid}/payroll/schedule")]
[RequireFeature(SchoolFeature.Payroll)]
public class PayrollScheduleController : SchoolScopedControllerBase
{
    private readonly IPayrollScheduleSettingsService _schedule;
    private readonly IPayrollActionConfirmationService _confirmation;

    public PayrollScheduleController(
        IPayrollScheduleSettingsService schedule,
        IPayrollActionConfirmationService confirmation)
    {
        _schedule = schedule;
        _confirmation = confirmation;
    }

    [HttpGet]
    [HasPermission("payroll.view")]
    public async Task<IActionResult> Get(Guid schoolId, CancellationToken cancellationToken)
    {
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;
        return Ok(await _schedule.GetAsync(schoolId, cancellationToken));
    }

    [HttpPut]
    [HasPermission("payroll.manage")]
    public async Task<IActionResult> Upsert(Guid schoolId, [FromBody] UpsertPayrollScheduleRequest request, CancellationToken cancellationToken)
    {
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;
        var result = await _schedule.UpsertAsync(schoolId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("auto-disburse/request-code")]
    [HasPermission("payroll.disburse")]
    public async Task<IActionResult> RequestAutoDisburseCode(Guid schoolId, CancellationToken cancellationToken)
    {
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;
        // The action and the null argument must match those given to VerifyCodeAsync in
        // SetAutoDisburse, or a code issued here would not be the one checked there.
        var result = await _confirmation.RequestCodeAsync(schoolId, PayrollConfirmationAction.ToggleAutoDisburse, null, cancellationToken);
        return result.Succeeded ? Ok() : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("auto-disburse")]
    [HasPermission("payroll.disburse")]
    public async Task<IActionResult> SetAutoDisburse(Guid schoolId, [FromBody] SetAutoDisburseRequest request, CancellationToken cancellationToken)
    {
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;

        var verified = await _confirmation.VerifyCodeAsync(
            schoolId, PayrollConfirmationAction.ToggleAutoDisburse, null, request.Code, cancellationToken);
        // Verification comes before the change, so a wrong or missing code stops the request with
        // its errors and nothing is written; CurrentActor is then passed along with the change.
        if (!verified.Succeeded) return BadRequest(new { errors = verified.Errors });

        var result = await _schedule.SetAutoDisburseAsync(schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }
}
