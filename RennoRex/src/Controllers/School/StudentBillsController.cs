/*
 * Manages a school's student bills: generating them, listing and reading them with filters,
 * excluding or cancelling one, changing its amount, reading change audits and listing the payments
 * made against a bill. Bill work goes through the bill service, and only the payments listing uses
 * the fee payment service. Every action checks access to the school in the route before anything
 * else and returns the base class's result when it is non-null. Single-item reads turn a failed
 * result into 404, and the three changes to a bill turn it into 400. List endpoints return 200
 * with whatever the service gives, and each write passes CurrentActor to the service.
 */
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.StudentBills;
using RalleTo.Application.FeePayments;
using RalleTo.Domain.Enums;
using RennoRex.Authorization;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/bills")]
[RequireFeature(SchoolFeature.FeeManagement)]
public class StudentBillsController : SchoolScopedControllerBase
{
    private readonly IStudentBillService _bills;
    private readonly IFeePaymentService _payments;

    public StudentBillsController(IStudentBillService bills, IFeePaymentService payments)
    {
        _bills = bills;
        _payments = payments;
    }

    // POST /school/{schoolId}/bills/generate
    [HttpPost("generate")]
    [HasPermission("fees.manage")]
    public async Task<IActionResult> Generate(Guid schoolId, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck is not null) return accessCheck;

        // Covers the whole school with no term or filter input, and the response carries only the
        // count the service returns, e.g. { generatedCount: 12 }.
        var count = await _bills.GenerateBillsAsync(schoolId, CurrentActor, cancellationToken);
        return Ok(new { generatedCount = count });
    }

    // GET /school/{schoolId}/bills
    [HttpGet]
    [HasPermission("fees.view")]
    public async Task<IActionResult> GetAll(
        Guid schoolId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        [FromQuery] Guid? termId = null,
        [FromQuery] StudentSearchField? searchField = null,
        [FromQuery] string? search = null,
        [FromQuery] Guid? feeCategoryId = null,
        [FromQuery] string? status = null,
        CancellationToken cancellationToken = default)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck is not null) return accessCheck;

        // Query values are copied as bound. page and pageSize fall back to 1 and 20 only when
        // omitted, so an explicit 0 reaches the service. status is a free string rather than an
        // enum, and absent filters are passed as null.
        var query = new StudentBillQuery
        {
            Page = page,
            PageSize = pageSize,
            TermId = termId,
            SearchField = searchField,
            Search = search,
            FeeCategoryId = feeCategoryId,
            Status = status,
        };

        var result = await _bills.GetAllAsync(schoolId, query, cancellationToken);
        return Ok(result);
    }

    // GET /school/{schoolId}/bills/{id}
    [HttpGet("{id:guid}")]
    [HasPermission("fees.view")]
    public async Task<IActionResult> GetById(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck is not null) return accessCheck;

        var result = await _bills.GetByIdAsync(schoolId, id, cancellationToken);
        // Any failed result is reported as 404 with the service's errors, whatever its cause.
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    // POST /school/{schoolId}/bills/{id}/exclude
    [HttpPost("{id:guid}/exclude")]
    [HasPermission("fees.manage")]
    public async Task<IActionResult> Exclude(
        Guid schoolId, Guid id,
        ExcludeBillRequest request,
        CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck is not null) return accessCheck;

        // Failures of exclude, cancel and amount changes map to 400, not 404, so a rejected change
        // and an unknown bill id both come back as a bad request.
        var result = await _bills.ExcludeAsync(schoolId, id, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    // POST /school/{schoolId}/bills/{id}/cancel
    [HttpPost("{id:guid}/cancel")]
    [HasPermission("fees.manage")]
    public async Task<IActionResult> Cancel(
        Guid schoolId, Guid id,
        CancelBillRequest request,
        CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck is not null) return accessCheck;

        // The cancel request and CurrentActor go to the service, and any rejection it returns is
        // answered with 400 and its errors.
        var result = await _bills.CancelAsync(schoolId, id, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    // PATCH /school/{schoolId}/bills/{id}/amount
    [HttpPatch("{id:guid}/amount")]
    [HasPermission("fees.manage")]
    public async Task<IActionResult> UpdateAmount(
        Guid schoolId, Guid id,
        UpdateBillAmountRequest request,
        CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck is not null) return accessCheck;

        // PATCH carries the new amount in the body, and a successful result's Data is returned as
        // the response.
        var result = await _bills.UpdateAmountAsync(schoolId, id, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    // GET /school/{schoolId}/bills/audit
    [HttpGet("audit")]
    [HasPermission("fees.view")]
    public async Task<IActionResult> GetGeneralAudit(
        Guid schoolId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        [FromQuery] Guid? studentBillId = null,
        [FromQuery] StudentSearchField? searchField = null,
        [FromQuery] string? search = null,
        CancellationToken cancellationToken = default)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck is not null) return accessCheck;

        // The literal audit segment cannot match the {id:guid} routes because of the guid
        // constraint, so /bills/audit reaches this action and /bills/{id}/audit reaches GetAudit.
        // studentBillId is an optional filter here, unlike the route id there.
        var query = new GeneralAuditQuery
        {
            Page = page,
            PageSize = pageSize,
            StudentBillId = studentBillId,
            SearchField = searchField,
            Search = search,
        };

        var result = await _bills.GetGeneralAuditAsync(schoolId, query, cancellationToken);
        return Ok(result);
    }

    // GET /school/{schoolId}/bills/audit/{auditId}
    [HttpGet("audit/{auditId:guid}")]
    [HasPermission("fees.view")]
    public async Task<IActionResult> GetAuditById(Guid schoolId, Guid auditId, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck is not null) return accessCheck;

        // Looks up one audit entry by its own id, not by a bill id.
        var result = await _bills.GetAuditByIdAsync(schoolId, auditId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    // GET /school/{schoolId}/bills/{id}/audit
    [HttpGet("{id:guid}/audit")]
    [HasPermission("fees.view")]
    public async Task<IActionResult> GetAudit(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck is not null) return accessCheck;

        // Returns the audit for one bill, keyed by the bill id from the route.
        var result = await _bills.GetAuditAsync(schoolId, id, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    // GET /school/{schoolId}/bills/{id}/payments
    [HttpGet("{id:guid}/payments")]
    [HasPermission("fees.view")]
    public async Task<IActionResult> GetPayments(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck is not null) return accessCheck;

        // Payments come from the fee payment service, not the bill service, and a failed result is
        // answered with 404.
        var result = await _payments.GetForBillAsync(schoolId, id, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }
}
