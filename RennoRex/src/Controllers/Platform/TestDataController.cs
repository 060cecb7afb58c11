/*
 * Generates four bulk-import test files for one school: students and staff, each in a valid and an
 * invalid variant. The four calls run one after another in a fixed order. The first failure
 * returns 400 with that call's errors, and whatever the earlier calls produced is not returned.
 * Only when all four succeed are their results bundled into one 200 response.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Common;
using RalleTo.Application.StaffMembers;
using RalleTo.Application.Students;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/test-data")]
public class TestDataController(
    IBulkStudentImportService studentImport,
    IBulkStaffImportService staffImport) : ControllerBase
{
    private readonly IBulkStudentImportService _studentImport = studentImport;
    private readonly IBulkStaffImportService _staffImport = staffImport;

    /// <summary>
    /// The permission check is on this action rather than the class, so it covers only this
    /// endpoint.
    /// </summary>
    [HttpPost("schools/{schoolId:guid}/bulk-import-test-files")]
    [HasPlatformPermission("bulk-imports.manage")]
    public async Task<IActionResult> GenerateBulkImportTestFiles(
        Guid schoolId,
        CancellationToken cancellationToken)
    {
        // valid: true asks for a file meant to pass import and valid: false for one meant to fail;
        // the student pair runs before the staff pair.
        var studentsPassing = await _studentImport.GenerateTestFileAsync(schoolId, valid: true, cancellationToken);
        if (!studentsPassing.Succeeded) return BadRequest(new { errors = studentsPassing.Errors });

        var studentsFailing = await _studentImport.GenerateTestFileAsync(schoolId, valid: false, cancellationToken);
        if (!studentsFailing.Succeeded) return BadRequest(new { errors = studentsFailing.Errors });

        var staffPassing = await _staffImport.GenerateTestFileAsync(schoolId, valid: true, cancellationToken);
        if (!staffPassing.Succeeded) return BadRequest(new { errors = staffPassing.Errors });

        var staffFailing = await _staffImport.GenerateTestFileAsync(schoolId, valid: false, cancellationToken);
        if (!staffFailing.Succeeded) return BadRequest(new { errors = staffFailing.Errors });

        // Each Data is asserted non-null because its call has already been checked as succeeded
        // above.
        return Ok(new BulkImportTestFilesDto
        {
            StudentsPassing = studentsPassing.Data!,
            StudentsFailing = studentsFailing.Data!,
            StaffPassing = staffPassing.Data!,
            StaffFailing = staffFailing.Data!
        });
    }
}
