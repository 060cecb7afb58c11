/*
 * Manages a school's staff records: create, read, update and delete, paged search, per-person and
 * bulk data reports, bulk Excel export, and a template-based bulk import, each delegated to one of
 * four injected services. Every action runs CheckSchoolAccess first and returns its result when
 * non-null. The list and single-record reads need staff.view, and the rest need staff.manage.
 * Service results are unwrapped by checking Succeeded, and failures map to 400 or 404 with the
 * error list, except bulk delete, whose result object is returned with 200 as-is. The report and
 * export actions pass the caller's name claim to their service.
 */
using RennoRex.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Common;
using RalleTo.Application.StaffMembers;
using RalleTo.Application.Students;
using RalleTo.Domain.Enums;
using System.Security.Claims;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/staff")]
public class StaffController : SchoolScopedControllerBase
{
    private readonly IStaffService _staff;
    private readonly IStaffDataReportService _staffData;
    private readonly IBulkStaffExcelService _excel;
    private readonly IBulkStaffImportService _import;

    public StaffController(
        IStaffService staff,
        IStaffDataReportService staffData,
        IBulkStaffExcelService excel,
        IBulkStaffImportService import)
    {
        _staff = staff;
        _staffData = staffData;
        _excel = excel;
        _import = import;
    }

    /// <summary>
    /// Binds the request from form fields rather than a JSON body; Update does the same.
    /// </summary>
    [HttpPost]
    [HasPermission("staff.manage")]
    public async Task<IActionResult> Create(Guid schoolId, [FromForm] CreateStaffRequest request, CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        var result = await _staff.CreateAsync(schoolId, request, cancellationToken);
        if (!result.Succeeded)
        {
            return BadRequest(new { errors = result.Errors });
        }
        // On success Data is assumed non-null. The 201 response carries a Location pointing at
        // GetById with the same schoolId and the new Id, plus the created record as its body.
        return CreatedAtAction(nameof(GetById), new { schoolId, id = result.Data!.Id }, result.Data);
    }

    [HttpGet]
    [HasPermission("staff.view")]
    public async Task<IActionResult> GetAll(
        Guid schoolId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        [FromQuery] StaffSearchField? searchField = null,
        [FromQuery] string? search = null,
        CancellationToken cancellationToken = default)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        // Defaults of page 1 and 20 apply only when a parameter is absent; searchField and search
        // are both optional and are passed through as null when missing.
        var result = await _staff.GetAllAsync(schoolId, page, pageSize, searchField, search, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    [HasPermission("staff.view")]
    public async Task<IActionResult> GetById(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        var result = await _staff.GetByIdAsync(schoolId, id, cancellationToken);
        if (!result.Succeeded)
        {
            // A failed lookup is reported as 404 whatever the cause, with the service's error
            // list.
            return NotFound(new { errors = result.Errors });
        }
        return Ok(result.Data);
    }

    [HttpGet("{id:guid}/data")]
    [HasPermission("staff.manage")]
    public async Task<IActionResult> GetStaffData(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        // Falls back to "Admin" when the token has no name claim, so the report service always
        // gets a non-null name.
        var currentUserName = User.FindFirstValue(ClaimTypes.Name) ?? "Admin";

        var result = await _staffData.GenerateAsync(schoolId, id, currentUserName, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpPut("{id:guid}")]
    [HasPermission("staff.manage")]
    public async Task<IActionResult> Update(Guid schoolId, Guid id, [FromForm] UpdateStaffRequest request, CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        var result = await _staff.UpdateAsync(schoolId, id, request, cancellationToken);
        if (!result.Succeeded)
        {
            return BadRequest(new { errors = result.Errors });
        }
        return Ok(result.Data);
    }

    [HttpPost("data/bulk")]
    [HasPermission("staff.manage")]
    public async Task<IActionResult> BulkStaffData(Guid schoolId, BulkStaffDataRequest request, CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        // An empty or missing id list is rejected before any service call, so GenerateBulkAsync
        // never receives zero ids.
        if (request.Ids == null || request.Ids.Count == 0)
        {
            return BadRequest(new { errors = new[] { "No staff IDs provided." } });
        }

        var currentUserName = User.FindFirstValue(ClaimTypes.Name) ?? "Admin";

        var result = await _staffData.GenerateBulkAsync(schoolId, request.Ids, currentUserName, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("excel/bulk")]
    [HasPermission("staff.manage")]
    public async Task<IActionResult> BulkStaffExcel(Guid schoolId, BulkStaffDataRequest request, CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        // Same empty-list guard as BulkStaffData; both endpoints share BulkStaffDataRequest.
        if (request.Ids == null || request.Ids.Count == 0)
        {
            return BadRequest(new { errors = new[] { "No staff IDs provided." } });
        }

        var currentUserName = User.FindFirstValue(ClaimTypes.Name) ?? "Admin";

        var result = await _excel.GenerateAsync(schoolId, request.Ids, currentUserName, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpGet("bulk-import/template")]
    [HasPermission("staff.manage")]
    public async Task<IActionResult> BulkImportTemplate(Guid schoolId, CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        // The template is produced per school, and a failed result maps to 400 rather than 404.
        var result = await _import.GenerateTemplateAsync(schoolId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("bulk-import")]
    [HasPermission("staff.manage")]
    public async Task<IActionResult> BulkImport(Guid schoolId, IFormFile file, CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        // The caller id comes from the NameIdentifier claim. Guid.Parse throws if that claim is
        // absent or not a GUID, so this action requires a token carrying a GUID user id.
        var userId = Guid.Parse(User.FindFirstValue(ClaimTypes.NameIdentifier)!);
        // The uploaded file is passed to ImportAsync without being read here; any parsing happens
        // in the import service.
        var result = await _import.ImportAsync(schoolId, userId, file, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpDelete("bulk")]
    [HasPermission("staff.manage")]
    public async Task<IActionResult> BulkDelete(Guid schoolId, BulkDeleteStaffRequest request, CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        if (request.Ids == null || request.Ids.Count == 0)
        {
            return BadRequest(new { errors = new[] { "No IDs provided." } });
        }

        // Unlike Delete, the outcome is not checked for Succeeded; whatever BulkDeleteAsync
        // returns is sent with 200.
        var result = await _staff.BulkDeleteAsync(schoolId, request.Ids, cancellationToken);
        return Ok(result);
    }

    [HttpDelete("{id:guid}")]
    [HasPermission("staff.manage")]
    public async Task<IActionResult> Delete(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult != null) return accessResult;

        // Success yields 204 with no body. A failed result becomes 400 here, unlike GetById, which
        // maps failure to 404.
        var result = await _staff.DeleteAsync(schoolId, id, cancellationToken);
        if (!result.Succeeded)
        {
            return BadRequest(new { errors = result.Errors });
        }
        return NoContent();
    }
}
