/*
 * Serves the payroll run lifecycle for one school: listing and reading runs, creating a draft,
 * recalculating, approving, marking lines paid, producing a bank upload CSV and payslips, and
 * paying lines out. Reads need payroll.view, most other actions payroll.manage, and any money
 * movement payroll.disburse. Paying a single line or a whole run takes two calls: a request-code
 * endpoint asks the confirmation service for a code keyed to the action kind and the line or run
 * id, and the matching confirm endpoint verifies that code before the disbursement service is
 * invoked.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Payroll;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/payroll/runs")]
[RequireFeature(SchoolFeature.Payroll)]
public class PayrollRunsController : SchoolScopedControllerBase
{
    /// <summary>
    /// Run service for reading and editing runs, disbursement service for paying out, confirmation
    /// service for the request-code/verify pairs.
    /// </summary>
    private readonly IPayrollRunService _runs;
    private readonly IPayrollDisbursementService _disbursement;
    private readonly IPayrollActionConfirmationService _confirmation;

    public PayrollRunsController(
        IPayrollRunService runs,
        IPayrollDisbursementService disbursement,
        IPayrollActionConfirmationService confirmation)
    {
        _runs = runs;
        _disbursement = disbursement;
        _confirmation = confirmation;
    }

    [HttpGet]
    [HasPermission("payroll.view")]
    public async Task<IActionResult> GetAll(
        Guid schoolId,
        [FromQuery] int page,
        [FromQuery] int pageSize,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        // Missing or zero page and pageSize fall back to 1 and 20; negative values are forwarded
        // unchanged.
        var result = await _runs.GetAllAsync(schoolId, page == 0 ? 1 : page, pageSize == 0 ? 20 : pageSize, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{runId:guid}")]
    [HasPermission("payroll.view")]
    public async Task<IActionResult> GetById(Guid schoolId, Guid runId, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        var result = await _runs.GetByIdAsync(schoolId, runId, cancellationToken);
        // A failed lookup maps to 404 here, while the other actions map failures to 400.
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpPost]
    [HasPermission("payroll.manage")]
    public async Task<IActionResult> CreateDraft(Guid schoolId, CreatePayrollRunRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        // The current actor is passed to the run service along with the draft's details.
        var result = await _runs.CreateDraftAsync(schoolId, request, CurrentActor, cancellationToken);
        if (!result.Succeeded) return BadRequest(new { errors = result.Errors });
        // Answers 201 with a Location built from GetById's route, the school id and the new run's
        // id; the null-forgiving access expects Data to be set whenever the result succeeded.
        return CreatedAtAction(nameof(GetById), new { schoolId, runId = result.Data!.Id }, result.Data);
    }

    [HttpPost("{runId:guid}/recalculate")]
    [HasPermission("payroll.manage")]
    public async Task<IActionResult> Recalculate(Guid schoolId, Guid runId, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        var result = await _runs.RecalculateAsync(schoolId, runId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{runId:guid}/approve")]
    [HasPermission("payroll.manage")]
    public async Task<IActionResult> Approve(Guid schoolId, Guid runId, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        // The approving actor is passed to the service along with the run id.
        var result = await _runs.ApproveAsync(schoolId, runId, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPut("{runId:guid}/lines/{lineId:guid}/paid")]
    [HasPermission("payroll.manage")]
    public async Task<IActionResult> MarkLinePaid(
        Guid schoolId,
        Guid runId,
        Guid lineId,
        MarkPayslipLinePaidRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        // Marks a single payslip line paid; run id, line id, request body and actor all go to the
        // service.
        var result = await _runs.MarkLinePaidAsync(schoolId, runId, lineId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpGet("{runId:guid}/bank-upload-csv")]
    [HasPermission("payroll.manage")]
    public async Task<IActionResult> GenerateBankUploadCsv(Guid schoolId, Guid runId, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        // The generated CSV content is returned through Ok as the response body, not as a file
        // download.
        var result = await _runs.GenerateBankUploadCsvAsync(schoolId, runId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpGet("{runId:guid}/lines/{lineId:guid}/payslip")]
    [HasPermission("payroll.view")]
    public async Task<IActionResult> GeneratePayslip(Guid schoolId, Guid runId, Guid lineId, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        // Only payroll.view is needed, so viewers can fetch any line's payslip.
        var result = await _runs.GeneratePayslipAsync(schoolId, runId, lineId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{runId:guid}/lines/{lineId:guid}/resend-payslip")]
    [HasPermission("payroll.manage")]
    public async Task<IActionResult> ResendPayslip(Guid schoolId, Guid runId, Guid lineId, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        var result = await _runs.ResendPayslipNotificationAsync(schoolId, runId, lineId, cancellationToken);
        // Success answers with an empty 200; nothing from the resend is returned.
        return result.Succeeded ? Ok() : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{runId:guid}/lines/{lineId:guid}/send/request-code")]
    [HasPermission("payroll.disburse")]
    public async Task<IActionResult> RequestSendLineCode(Guid schoolId, Guid runId, Guid lineId, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        // The line id is the confirmation target and no payload hash is passed, so the code is
        // keyed to the action kind and the line.
        var result = await _confirmation.RequestCodeAsync(schoolId, PayrollConfirmationAction.DisburseLine, lineId, cancellationToken);
        return result.Succeeded ? Ok() : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{runId:guid}/lines/{lineId:guid}/send")]
    [HasPermission("payroll.disburse")]
    public async Task<IActionResult> SendLine(
        Guid schoolId,
        Guid runId,
        Guid lineId,
        ConfirmPayrollActionRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        // Verifies with the same action kind and line id used when the code was requested, so a
        // code requested for another line or for DisburseRun is checked against different
        // arguments.
        var verified = await _confirmation.VerifyCodeAsync(
            schoolId, PayrollConfirmationAction.DisburseLine, lineId, request.Code, cancellationToken);
        if (!verified.Succeeded) return BadRequest(new { errors = verified.Errors });

        var sent = await _disbursement.SendLineAsync(schoolId, runId, lineId, CurrentActor, cancellationToken);
        // A failed send stops here and its errors become a 400.
        if (!sent.Succeeded) return BadRequest(new { errors = sent.Errors });

        // Re-reads the whole run after sending, so the response carries the updated run rather
        // than the send's own result.
        var run = await _runs.GetByIdAsync(schoolId, runId, cancellationToken);
        return Ok(run.Data);
    }

    [HttpPost("{runId:guid}/disburse-all/request-code")]
    [HasPermission("payroll.disburse")]
    public async Task<IActionResult> RequestDisburseAllCode(Guid schoolId, Guid runId, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        // The run id is the confirmation target here, in contrast to the line id used for
        // single-line sends.
        var result = await _confirmation.RequestCodeAsync(schoolId, PayrollConfirmationAction.DisburseRun, runId, cancellationToken);
        return result.Succeeded ? Ok() : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{runId:guid}/disburse-all")]
    [HasPermission("payroll.disburse")]
    public async Task<IActionResult> DisburseAll(
        Guid schoolId,
        Guid runId,
        ConfirmPayrollActionRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } a) return a;
        var verified = await _confirmation.VerifyCodeAsync(
            schoolId, PayrollConfirmationAction.DisburseRun, runId, request.Code, cancellationToken);
        // The disbursement service runs only after this verification succeeds.
        if (!verified.Succeeded) return BadRequest(new { errors = verified.Errors });

        // The disbursement summary is returned as the 200 body directly, without checking a
        // success flag.
        var summary = await _disbursement.DisburseRunAsync(schoolId, runId, CurrentActor, cancellationToken);
        return Ok(summary);
    }
}
