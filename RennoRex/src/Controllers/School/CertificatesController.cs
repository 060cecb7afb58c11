/*
 * Exposes certificate endpoints under a school route, hands each request to ICertificateService
 * and turns its result into an HTTP response. Every action first calls CheckSchoolAccess and, when
 * that returns a non-null result, sends it back unchanged before any service call. Reads,
 * downloads and previews carry a four-permission HasAnyPermission list, while each create, edit
 * and approve step carries a single HasPermission. Mutating calls also pass CurrentActor. Failures
 * come back as 400 with the service errors, except single lookups, which use 404.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Certificates;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/certificates")]
public class CertificatesController : SchoolScopedControllerBase
{
    /// <summary>
    /// Every action delegates to this service once the school access check has passed.
    /// </summary>
    private readonly ICertificateService _certificates;

    public CertificatesController(ICertificateService certificates)
    {
        _certificates = certificates;
    }

    [HttpGet("types")]
    [HasAnyPermission("certificates.view", "certificates.create", "certificates.edit", "certificates.approve")]
    public IActionResult GetTypes(Guid schoolId)
    {
        // A non-null value is a finished response from the base controller, so returning it stops
        // the action before the service sees the school id.
        var r = CheckSchoolAccess(schoolId);
        if (r is not null) return r;
        // The catalog is fetched synchronously with no success check, so whatever the service
        // returns goes out as 200.
        return Ok(_certificates.GetTypeCatalog());
    }

    [HttpGet]
    [HasAnyPermission("certificates.view", "certificates.create", "certificates.edit", "certificates.approve")]
    public async Task<IActionResult> GetHistory(
        Guid schoolId,
        [FromQuery] Guid? studentId,
        [FromQuery] string? type,
        [FromQuery] string? status,
        [FromQuery] Guid? academicYearId,
        [FromQuery] Guid? batchId,
        [FromQuery] string? search,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        CancellationToken cancellationToken = default)
    {
        var r = CheckSchoolAccess(schoolId);
        if (r is not null) return r;

        // Type and Status parse case-insensitively: if ApprovalStatus has a member Approved,
        // ?status=approved selects it. A missing or unrecognised string leaves that filter null
        // instead of failing the request. Enum.TryParse also accepts numeric text, so ?type=2
        // yields whatever value 2 casts to. Paging values pass through unchanged, defaulting to 1
        // and 20 when omitted.
        var query = new CertificateHistoryQuery
        {
            StudentId = studentId,
            Type = Enum.TryParse<CertificateType>(type, true, out var t) ? t : null,
            Status = Enum.TryParse<ApprovalStatus>(status, true, out var s) ? s : null,
            AcademicYearId = academicYearId,
            BatchId = batchId,
            Search = search,
            Page = page,
            PageSize = pageSize
        };

        var result = await _certificates.GetHistoryAsync(schoolId, query, cancellationToken);
        // Errors are wrapped in an anonymous object so the 400 body carries them under an Errors
        // property.
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { result.Errors });
    }

    [HttpGet("{id:guid}")]
    [HasAnyPermission("certificates.view", "certificates.create", "certificates.edit", "certificates.approve")]
    public async Task<IActionResult> GetById(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var r = CheckSchoolAccess(schoolId);
        if (r is not null) return r;
        var result = await _certificates.GetByIdAsync(schoolId, id, cancellationToken);
        // A failed single lookup maps to 404, unlike the list, where failure is a 400.
        return result.Succeeded ? Ok(result.Data) : NotFound(new { result.Errors });
    }

    [HttpGet("{id:guid}/download")]
    [HasAnyPermission("certificates.view", "certificates.create", "certificates.edit", "certificates.approve")]
    public async Task<IActionResult> Download(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var r = CheckSchoolAccess(schoolId);
        if (r is not null) return r;
        var result = await _certificates.GetDownloadUrlAsync(schoolId, id, cancellationToken);
        // The service's result data is returned as JSON, not as a file stream, and a failure here
        // is reported as 400 rather than 404.
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { result.Errors });
    }

    [HttpPost("preview")]
    [HasAnyPermission("certificates.create", "certificates.edit")]
    public async Task<IActionResult> Preview(Guid schoolId, CertificatePreviewRequest request, CancellationToken cancellationToken)
    {
        var r = CheckSchoolAccess(schoolId);
        if (r is not null) return r;
        // PreviewAsync yields the PDF bytes directly, with no result wrapper, so this action has
        // no failure branch and any exception from the service propagates.
        var pdf = await _certificates.PreviewAsync(schoolId, request, cancellationToken);
        return File(pdf, "application/pdf");
    }

    [HttpGet("{id:guid}/preview")]
    [HasAnyPermission("certificates.view", "certificates.create", "certificates.edit", "certificates.approve")]
    public async Task<IActionResult> PreviewById(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var r = CheckSchoolAccess(schoolId);
        if (r is not null) return r;
        var result = await _certificates.PreviewByIdAsync(schoolId, id, cancellationToken);
        // The null-forgiving operator relies on Data being set whenever Succeeded is true.
        return result.Succeeded ? File(result.Data!, "application/pdf") : NotFound(new { result.Errors });
    }

    [HttpPost]
    [HasPermission("certificates.create")]
    public async Task<IActionResult> Create(Guid schoolId, CreateCertificateRequest request, CancellationToken cancellationToken)
    {
        var r = CheckSchoolAccess(schoolId);
        if (r is not null) return r;
        // CurrentActor from the base controller is passed along with the request body.
        var result = await _certificates.CreateAsync(schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { result.Errors });
    }

    [HttpPost("bulk")]
    [HasPermission("certificates.create")]
    public async Task<IActionResult> CreateBulk(Guid schoolId, BulkCreateCertificateRequest request, CancellationToken cancellationToken)
    {
        var r = CheckSchoolAccess(schoolId);
        if (r is not null) return r;
        // One service call handles the whole set, and a failed result becomes a single 400.
        var result = await _certificates.CreateBulkAsync(schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { result.Errors });
    }

    [HttpPost("batches/{batchId:guid}/submit")]
    [HasPermission("certificates.create")]
    public async Task<IActionResult> SubmitBatch(Guid schoolId, Guid batchId, CancellationToken cancellationToken)
    {
        var r = CheckSchoolAccess(schoolId);
        if (r is not null) return r;
        var result = await _certificates.SubmitBatchAsync(schoolId, batchId, CurrentActor, cancellationToken);
        // The service's data is wrapped as { updated = ... }, so clients read it from an updated
        // field instead of receiving the raw value.
        return result.Succeeded ? Ok(new { updated = result.Data }) : BadRequest(new { result.Errors });
    }

    [HttpPut("{id:guid}")]
    [HasPermission("certificates.edit")]
    public async Task<IActionResult> Update(Guid schoolId, Guid id, UpdateCertificateRequest request, CancellationToken cancellationToken)
    {
        var r = CheckSchoolAccess(schoolId);
        if (r is not null) return r;
        // The certificate is chosen by the route id, and the body is passed alongside it.
        var result = await _certificates.UpdateAsync(schoolId, id, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { result.Errors });
    }

    [HttpPost("{id:guid}/approve")]
    [HasPermission("certificates.approve")]
    public async Task<IActionResult> Approve(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var r = CheckSchoolAccess(schoolId);
        if (r is not null) return r;
        var result = await _certificates.ApproveAsync(schoolId, id, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { result.Errors });
    }

    [HttpPost("approve-bulk")]
    [HasPermission("certificates.approve")]
    public async Task<IActionResult> ApproveBulk(Guid schoolId, CertificateBulkApproveRequest request, CancellationToken cancellationToken)
    {
        var r = CheckSchoolAccess(schoolId);
        if (r is not null) return r;
        // Only CertificateIds is taken from the body and handed to ApproveManyAsync.
        var result = await _certificates.ApproveManyAsync(schoolId, request.CertificateIds, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { result.Errors });
    }

    [HttpPost("{id:guid}/return")]
    [HasPermission("certificates.approve")]
    public async Task<IActionResult> Return(Guid schoolId, Guid id, CertificateReturnRequest request, CancellationToken cancellationToken)
    {
        var r = CheckSchoolAccess(schoolId);
        if (r is not null) return r;
        // The body supplies only Reason, which goes to ReturnAsync with the route id and actor.
        // Returning shares the approve permission.
        var result = await _certificates.ReturnAsync(schoolId, id, request.Reason, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { result.Errors });
    }
}
