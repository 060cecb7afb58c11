/*
 * Manages a student's pickup persons for a parent: listing, creating, updating and deactivating
 * them. Each action first calls ParentAccessGuard to confirm the parent is linked to the student
 * and to get the school id. If that fails, the action returns 404 with "Student not found.". The
 * visitor management service then works within that school and student. Create and update bind
 * their requests from form data and not JSON.
 */
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Common;
using RalleTo.Application.ParentApp;
using RalleTo.Application.VisitorManagement;

namespace RennoRex.Controllers.ParentApp;

[Route("parentapp/{studentId:guid}/pickup-persons")]
public class ParentPickupPersonsController(IApplicationDbContext db, IVisitorManagementService visitors) : ParentScopedControllerBase
{
    [HttpGet]
    public async Task<IActionResult> GetAll(Guid studentId, CancellationToken cancellationToken)
    {
        // The guard runs before any service call, so the school id the service receives always
        // comes from the parent's link and never from the client.
        var schoolId = await ParentAccessGuard.AuthorizeAsync(db, CurrentParentId, studentId, cancellationToken);
        if (schoolId is null) return NotFound(new { errors = new[] { "Student not found." } });

        var pickups = await visitors.GetParentPickupPersonsAsync(schoolId.Value, studentId, cancellationToken);
        return Ok(pickups);
    }

    [HttpPost]
    public async Task<IActionResult> Create(
        Guid studentId,
        [FromForm] CreatePickupPersonRequest request,
        CancellationToken cancellationToken)
    {
        var schoolId = await ParentAccessGuard.AuthorizeAsync(db, CurrentParentId, studentId, cancellationToken);
        if (schoolId is null) return NotFound(new { errors = new[] { "Student not found." } });

        // The request is bound with FromForm, so the client must send form-encoded or multipart
        // data for these fields.
        var result = await visitors.CreateParentPickupPersonAsync(schoolId.Value, studentId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPut("{id:guid}")]
    public async Task<IActionResult> Update(
        Guid studentId,
        Guid id,
        [FromForm] UpdatePickupPersonRequest request,
        CancellationToken cancellationToken)
    {
        var schoolId = await ParentAccessGuard.AuthorizeAsync(db, CurrentParentId, studentId, cancellationToken);
        if (schoolId is null) return NotFound(new { errors = new[] { "Student not found." } });

        // id selects the pickup person and is passed along with both the school id and the student
        // id.
        var result = await visitors.UpdateParentPickupPersonAsync(schoolId.Value, studentId, id, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{id:guid}/deactivate")]
    public async Task<IActionResult> Deactivate(Guid studentId, Guid id, CancellationToken cancellationToken)
    {
        var schoolId = await ParentAccessGuard.AuthorizeAsync(db, CurrentParentId, studentId, cancellationToken);
        if (schoolId is null) return NotFound(new { errors = new[] { "Student not found." } });

        var result = await visitors.DeactivateParentPickupPersonAsync(schoolId.Value, studentId, id, cancellationToken);
        // Deactivation answers 204 with no body, whereas create and update return the saved data.
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }
}
