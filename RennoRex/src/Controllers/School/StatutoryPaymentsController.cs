/*
 * Provides HTTP endpoints under a school's payroll path that produce SSNIT and PAYE slips from
 * chosen payroll runs, submit statutory payment records and list them. Each action checks school
 * access first and returns the base class's result if it is non-null, then hands schoolId and its
 * inputs to the statutory payment service. A service result with Succeeded false becomes 400 with
 * its error list, while the listing always answers 200. The whole controller also carries a
 * payroll feature requirement.
 */
using System.Security.Claims;
using RennoRex.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using RalleTo.Application.Payroll;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/payroll/statutory-payments")]
[RequireFeature(SchoolFeature.Payroll)]
public class StatutoryPaymentsController : SchoolScopedControllerBase
{
    private readonly IStatutoryPaymentService _payments;

    public StatutoryPaymentsController(IStatutoryPaymentService payments)
    {
        _payments = payments;
    }

    /// <summary>
    /// runIds binds from repeated query keys such as ?runIds=a&amp;runIds=b, not from the body, and
    /// reaches the service as bound.
    /// </summary>
    [HttpPost("ssnit-slip")]
    [HasPermission("payroll.view")]
    public async Task<IActionResult> GenerateSsnitSlip(
        Guid schoolId,
        [FromQuery] List<Guid> runIds,
        CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck is not null) return accessCheck;

        var result = await _payments.GenerateSsnitSlipAsync(schoolId, runIds, cancellationToken);
        // Success returns only the result's Data; failure wraps the service's errors in an object
        // under an errors key.
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("paye-slip")]
    [HasPermission("payroll.view")]
    public async Task<IActionResult> GeneratePayeSlip(
        Guid schoolId,
        [FromQuery] List<Guid> runIds,
        CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck is not null) return accessCheck;

        var result = await _payments.GeneratePayeSlipAsync(schoolId, runIds, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("records")]
    [HasPermission("payroll.manage")]
    public async Task<IActionResult> SubmitRecord(
        Guid schoolId,
        SubmitStatutoryPaymentRequest request,
        CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck is not null) return accessCheck;

        // The request body and the base class's CurrentActor are passed on together with schoolId.
        var result = await _payments.SubmitRecordAsync(schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpGet("records")]
    [HasPermission("payroll.view")]
    public async Task<IActionResult> GetRecords(
        Guid schoolId,
        [FromQuery] int page,
        [FromQuery] int pageSize,
        [FromQuery] StatutoryPaymentType? type,
        CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck is not null) return accessCheck;

        // An omitted int query value binds to 0, so 0 here means "not given" and becomes page 1 or
        // size 20; e.g. ?page=3&pageSize=0 asks for page 3 of 20. Negative values pass through
        // unchanged, and type stays null when omitted.
        var result = await _payments.GetRecordsAsync(
            schoolId, type,
            page == 0 ? 1 : page,
            pageSize == 0 ? 20 : pageSize,
            cancellationToken);

        return Ok(result);
    }
}
