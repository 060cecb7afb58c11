/*
 * Exposes the HTTP endpoints for managing one school's students under the route
 * school/{schoolId}/students. Each action first runs CheckSchoolAccess on the route's schoolId and
 * returns its result if it is non-null. Otherwise the action hands the route, query and form
 * values to one of seven injected application services and maps the service's Succeeded flag to a
 * response: Ok, or BadRequest or NotFound carrying the service's Errors. Report-style endpoints
 * also pass a generatedBy name taken from the caller's claims. The controller keeps no state of
 * its own beyond these services.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Certificates;
using RalleTo.Application.Students;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/students")]
public class StudentsController : SchoolScopedControllerBase
{
    /// <summary>
    /// _students backs create, update, suspend, bulk delete, the lists and the assessment, billing
    /// and payment histories; every other service field is used by only one or two report, export
    /// or import endpoints.
    /// </summary>
    private readonly IStudentService _students;
    private readonly IAdminReportCardService _reportCards;
    private readonly IStudentDataReportService _studentData;
    private readonly IStudentBillsReportService _bills;
    private readonly IBulkStudentExcelService _excel;
    private readonly IBulkStudentImportService _import;
    private readonly ICertificateService _certificates;

    public StudentsController(
        IStudentService students,
        IAdminReportCardService reportCards,
        IStudentDataReportService studentData,
        IStudentBillsReportService bills,
        IBulkStudentExcelService excel,
        IBulkStudentImportService import,
        ICertificateService certificates)
    {
        _students = students;
        _reportCards = reportCards;
        _studentData = studentData;
        _bills = bills;
        _excel = excel;
        _import = import;
        _certificates = certificates;
    }

    /// <summary>
    /// The request is bound with [FromForm], so clients send form fields (multipart or url-encoded)
    /// rather than a JSON body.
    /// </summary>
    [HttpPost]
    [Authorization.HasPermission("students.manage")]
    public async Task<IActionResult> Create(Guid schoolId, [FromForm] CreateStudentRequest request, CancellationToken cancellationToken)
    {
        // The access check must run before any service call, so a caller refused for this schoolId
        // never reaches student data; the same two lines open every action here.
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        var result = await _students.CreateAsync(schoolId, request, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { result.Errors });

        // Answers 201 with the created student in the body and a Location header pointing at the
        // list route for this school, because no single-student GET by id exists here.
        return CreatedAtAction(nameof(GetAll), new { schoolId }, result.Data);
    }

    /// <summary>
    /// Paging defaults to page 1 with 20 rows; search, searchField and classId are optional and are
    /// passed unchanged to the service, which applies them.
    /// </summary>
    [HttpGet]
    [Authorization.HasPermission("students.view")]
    public async Task<IActionResult> GetAll(
        Guid schoolId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        [FromQuery] StudentSearchField? searchField = null,
        [FromQuery] string? search = null,
        [FromQuery] Guid? classId = null,
        CancellationToken cancellationToken = default)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        // The service result is returned as-is with 200, so paging or filter problems are reported
        // inside that payload, not as an HTTP error.
        var result = await _students.GetAllAsync(schoolId, page, pageSize, searchField, search, classId, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Same paging and search inputs as GetAll but with no class filter.
    /// </summary>
    [HttpGet("archived")]
    [Authorization.HasPermission("students.view")]
    public async Task<IActionResult> GetArchived(
        Guid schoolId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        [FromQuery] StudentSearchField? searchField = null,
        [FromQuery] string? search = null,
        CancellationToken cancellationToken = default)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        var result = await _students.GetArchivedAsync(schoolId, page, pageSize, searchField, search, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}/profile")]
    [Authorization.HasPermission("students.view")]
    public async Task<IActionResult> GetProfile(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        var result = await _students.GetByIdAsync(schoolId, id, cancellationToken);
        // Any failure from GetByIdAsync is reported as 404, whatever the error was.
        if (!result.Succeeded)
            return NotFound(new { result.Errors });

        return Ok(result.Data);
    }

    [HttpPut("{id:guid}")]
    [Authorization.HasPermission("students.manage")]
    public async Task<IActionResult> Update(
        Guid schoolId,
        Guid id,
        [FromForm] UpdateStudentRequest request,
        CancellationToken cancellationToken)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        // Unlike Create, Update passes CurrentActor from the base controller, so the service
        // learns who made the change.
        var result = await _students.UpdateAsync(schoolId, id, request, CurrentActor, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { result.Errors });

        return Ok(result.Data);
    }

    [HttpDelete]
    [Authorization.HasPermission("students.manage")]
    public async Task<IActionResult> BulkDelete(Guid schoolId, BulkDeleteStudentsRequest request, CancellationToken cancellationToken)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        // A null or empty Ids list is rejected with 400 here, before the service is called;
        // otherwise the service result is returned with 200 even if some ids were not deleted.
        if (request.Ids == null || request.Ids.Count == 0)
            return BadRequest(new { errors = new[] { "No IDs provided." } });

        var result = await _students.BulkDeleteAsync(schoolId, request.Ids, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}/assessments")]
    [Authorization.HasPermission("assessments.view")]
    public async Task<IActionResult> GetAssessments(
        Guid schoolId,
        Guid id,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 10,
        [FromQuery] Guid? academicYearId = null,
        [FromQuery] Guid? termId = null,
        CancellationToken cancellationToken = default)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        var result = await _students.GetAssessmentHistoryAsync(schoolId, id, page, pageSize, academicYearId, termId, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}/report-card")]
    [Authorization.HasPermission("assessments.view")]
    public async Task<IActionResult> GetReportCard(Guid schoolId, Guid id, [FromQuery] Guid termId, CancellationToken cancellationToken)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        // The generatedBy label is the caller's Name claim, or "Admin" when that claim is absent;
        // the four other report endpoints repeat this fallback.
        var generatedBy = User.FindFirstValue(System.Security.Claims.ClaimTypes.Name) ?? "Admin";
        var result = await _reportCards.GenerateAsync(schoolId, id, termId, generatedBy, cancellationToken);
        // A failed report-card generation is reported as 404, as with the single-student data
        // report below.
        return result.Succeeded ? Ok(result.Data) : NotFound(new { result.Errors });
    }

    [HttpGet("{id:guid}/data")]
    [Authorization.HasPermission("students.manage")]
    public async Task<IActionResult> GetStudentData(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        var generatedBy = User.FindFirstValue(System.Security.Claims.ClaimTypes.Name) ?? "Admin";
        var result = await _studentData.GenerateAsync(schoolId, id, generatedBy, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { result.Errors });
    }

    [HttpPost("{id:guid}/suspend")]
    [Authorization.HasPermission("students.manage")]
    public async Task<IActionResult> Suspend(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        var result = await _students.SuspendAsync(schoolId, id, cancellationToken);
        // Suspend reports failures as 400 rather than 404.
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { result.Errors });
    }

    [HttpGet("{id:guid}/certificates/download")]
    [Authorization.HasPermission("students.manage")]
    public async Task<IActionResult> DownloadStudentCertificates(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        var result = await _certificates.DownloadStudentCertificatesZipAsync(schoolId, id, cancellationToken);
        // On success the zip bytes are streamed as a file download with the service-supplied file
        // name; result.Data is assumed non-null whenever Succeeded is true.
        return result.Succeeded
            ? File(result.Data!.Content, "application/zip", result.Data.FileName)
            : NotFound(new { result.Errors });
    }

    [HttpPost("data/bulk")]
    [Authorization.HasPermission("students.manage")]
    public async Task<IActionResult> BulkStudentData(Guid schoolId, BulkStudentDataRequest request, CancellationToken cancellationToken)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;
        // Same empty-list guard as BulkDelete; the bulk reports answer failures with 400, while
        // the single-student report answers them with 404.
        if (request.Ids == null || request.Ids.Count == 0)
            return BadRequest(new { errors = new[] { "No student IDs provided." } });

        var generatedBy = User.FindFirstValue(System.Security.Claims.ClaimTypes.Name) ?? "Admin";
        var result = await _studentData.GenerateBulkAsync(schoolId, request.Ids, generatedBy, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { result.Errors });
    }

    [HttpPost("excel/bulk")]
    [Authorization.HasPermission("students.manage")]
    public async Task<IActionResult> BulkStudentExcel(Guid schoolId, BulkStudentDataRequest request, CancellationToken cancellationToken)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;
        if (request.Ids == null || request.Ids.Count == 0)
            return BadRequest(new { errors = new[] { "No student IDs provided." } });

        var generatedBy = User.FindFirstValue(System.Security.Claims.ClaimTypes.Name) ?? "Admin";
        // The Excel export reuses BulkStudentDataRequest, so it accepts the same list of student
        // ids as the bulk data report.
        var result = await _excel.GenerateAsync(schoolId, request.Ids, generatedBy, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { result.Errors });
    }

    [HttpGet("bulk-import/template")]
    [Authorization.HasPermission("students.manage")]
    public async Task<IActionResult> BulkImportTemplate(Guid schoolId, CancellationToken cancellationToken)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        // The template is built per school, so its contents can depend on that school's data.
        var result = await _import.GenerateTemplateAsync(schoolId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { result.Errors });
    }

    [HttpPost("bulk-import")]
    [Authorization.HasPermission("students.manage")]
    public async Task<IActionResult> BulkImport(Guid schoolId, IFormFile? file, CancellationToken cancellationToken)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        // The NameIdentifier claim must hold a GUID string; Guid.Parse throws when the claim is
        // missing or is not a GUID, and the action then returns no result of its own.
        var userId = Guid.Parse(User.FindFirstValue(System.Security.Claims.ClaimTypes.NameIdentifier)!);
        // When no file part is uploaded, file is null and that null is passed to ImportAsync.
        var result = await _import.ImportAsync(schoolId, userId, file!, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { result.Errors });
    }

    /// <summary>
    /// The printable bills statement is marked with fees.manage, while the paged billing, payment
    /// and summary views below need only fees.view.
    /// </summary>
    [HttpGet("{id:guid}/bills")]
    [Authorization.HasPermission("fees.manage")]
    public async Task<IActionResult> GetBillsStatement(Guid schoolId, Guid id, [FromQuery] Guid? academicYearId = null, [FromQuery] Guid? termId = null, CancellationToken cancellationToken = default)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        var generatedBy = User.FindFirstValue(System.Security.Claims.ClaimTypes.Name) ?? "Admin";
        var result = await _bills.GenerateAsync(schoolId, id, generatedBy, academicYearId, termId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { result.Errors });
    }

    /// <summary>
    /// Billing history pages default to 5 rows, payments to 10; both accept optional academic year
    /// and term filters.
    /// </summary>
    [HttpGet("{id:guid}/billing")]
    [Authorization.HasPermission("fees.view")]
    public async Task<IActionResult> GetBilling(
        Guid schoolId,
        Guid id,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 5,
        [FromQuery] Guid? academicYearId = null,
        [FromQuery] Guid? termId = null,
        CancellationToken cancellationToken = default)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        var result = await _students.GetBillingHistoryAsync(schoolId, id, page, pageSize, academicYearId, termId, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}/payments")]
    [Authorization.HasPermission("fees.view")]
    public async Task<IActionResult> GetPayments(
        Guid schoolId,
        Guid id,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 10,
        [FromQuery] Guid? academicYearId = null,
        [FromQuery] Guid? termId = null,
        CancellationToken cancellationToken = default)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        var result = await _students.GetPaymentHistoryAsync(schoolId, id, page, pageSize, academicYearId, termId, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}/billing/summary")]
    [Authorization.HasPermission("fees.view")]
    public async Task<IActionResult> GetBillingSummary(
        Guid schoolId,
        Guid id,
        [FromQuery] Guid? academicYearId = null,
        [FromQuery] Guid? termId = null,
        CancellationToken cancellationToken = default)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        // The summary uses the same year and term filters as the paged histories but returns no
        // paging.
        var result = await _students.GetBillingSummaryAsync(schoolId, id, academicYearId, termId, cancellationToken);
        return Ok(result);
    }
}
