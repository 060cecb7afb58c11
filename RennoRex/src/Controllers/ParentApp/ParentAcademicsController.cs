/*
 * Serves read-only GET endpoints for one student, all under a route prefix that carries the
 * student's id. Each action passes CurrentParentId from the base class, the route's studentId and
 * any query or route ids to one of four injected services. It then maps the result the same way:
 * success returns 200 with Data, and any failure returns 404 with the Errors list. No state is
 * shared between actions beyond the injected services, and no call depends on another having run
 * first.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Certificates;
using RalleTo.Application.ParentApp;

namespace RennoRex.Controllers.ParentApp;

/// <summary>
/// The guid constraint means a non-GUID segment matches none of these actions, so a malformed
/// student id gets a routing 404 before any service is called.
/// </summary>
[Route("parentapp/{studentId:guid}")]
public class ParentAcademicsController(
    IParentAcademicsService academics,
    IReportCardService reportCards,
    IParentBillsService bills,
    ICertificateService certificates) : ParentScopedControllerBase
{
    private readonly IParentAcademicsService _academics = academics;
    private readonly IReportCardService _reportCards = reportCards;
    private readonly IParentBillsService _bills = bills;
    private readonly ICertificateService _certificates = certificates;

    [HttpGet("academic-years")]
    public async Task<IActionResult> GetAcademicYears(Guid studentId, CancellationToken cancellationToken)
    {
        // Whatever the service rejects, including a parent not linked to the student, comes back
        // as 404 rather than 400 or 403, because every failed result is mapped to NotFound.
        var result = await _academics.GetAcademicYearsAsync(CurrentParentId, studentId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpGet("terms")]
    public async Task<IActionResult> GetTerms(
        Guid studentId,
        [FromQuery] Guid academicYearId,
        CancellationToken cancellationToken)
    {
        // academicYearId is not route-bound; a request without it binds Guid.Empty, which is
        // passed to the service unchanged.
        var result = await _academics.GetTermsAsync(CurrentParentId, studentId, academicYearId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpGet("assessments")]
    public async Task<IActionResult> GetAssessments(
        Guid studentId,
        [FromQuery] Guid termId,
        CancellationToken cancellationToken)
    {
        // termId comes from the query string, so omitting it sends Guid.Empty to the service, as
        // in GetTerms.
        var result = await _academics.GetAssessmentsAsync(CurrentParentId, studentId, termId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpGet("report-card")]
    public async Task<IActionResult> GetReportCard(
        Guid studentId,
        [FromQuery] Guid termId,
        CancellationToken cancellationToken)
    {
        // The report card is generated on each request by the report card service rather than read
        // by the academics service, and the generated Data is returned as the 200 body.
        var result = await _reportCards.GenerateAsync(CurrentParentId, studentId, termId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpGet("billing")]
    public async Task<IActionResult> GetBilling(
        Guid studentId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 10,
        CancellationToken cancellationToken = default)
    {
        // page and pageSize default to 1 and 10 only when absent and are not clamped here, so
        // ?page=0 reaches the service as 0, unlike the announcements page endpoint, which rewrites
        // zeros.
        var result = await _bills.GetBillingAsync(CurrentParentId, studentId, page, pageSize, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpGet("bills/download")]
    public async Task<IActionResult> DownloadBills(Guid studentId, CancellationToken cancellationToken)
    {
        // The generated bills are returned as the Data of an ordinary 200 result, not as a file
        // response, and no term or paging input narrows the request.
        var result = await _bills.GenerateAsync(CurrentParentId, studentId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpGet("payments/{paymentId:guid}/receipt")]
    public async Task<IActionResult> GetPaymentReceipt(Guid studentId, Guid paymentId, CancellationToken cancellationToken)
    {
        // Both studentId and paymentId go to the service, so a payment id is looked up in the
        // context of this parent and student.
        var result = await _bills.GenerateReceiptAsync(CurrentParentId, studentId, paymentId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpGet("certificates")]
    public async Task<IActionResult> GetCertificates(
        Guid studentId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 10,
        CancellationToken cancellationToken = default)
    {
        // Paging defaults match GetBilling (1 and 10) and are passed on unchecked.
        var result = await _certificates.GetParentHistoryAsync(CurrentParentId, studentId, page, pageSize, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpGet("certificates/{certificateId:guid}/download")]
    public async Task<IActionResult> DownloadCertificate(Guid studentId, Guid certificateId, CancellationToken cancellationToken)
    {
        // The action returns what the service produces for the download, as a 200 body; it does
        // not redirect or stream the certificate itself.
        var result = await _certificates.GetParentDownloadUrlAsync(
            CurrentParentId,
            studentId,
            certificateId,
            cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }
}
