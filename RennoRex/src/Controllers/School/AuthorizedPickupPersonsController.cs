/*
 * Lists and maintains the people authorized to pick up one student, with the school and student
 * taken from the route. Listing accepts either gate.view or gate.manage, while create, update and
 * deactivate are tagged with gate.manage only. Each action returns CheckSchoolAccess's result when
 * it is non-null. Otherwise it calls IVisitorManagementService with both route ids, adding
 * CurrentActor on writes. Removal is a POST to a deactivate sub-route rather than a DELETE.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.VisitorManagement;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/students/{studentId:guid}/pickup-persons")]
public class AuthorizedPickupPersonsController : SchoolScopedControllerBase
{
    private readonly IVisitorManagementService _visitors;

    public AuthorizedPickupPersonsController(IVisitorManagementService visitors)
    {
        _visitors = visitors;
    }

    [HttpGet]
    [HasAnyPermission("gate.view", "gate.manage")]
    public async Task<IActionResult> GetAll(
        Guid schoolId,
        Guid studentId,
        CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult is not null) return accessResult;

        var result = await _visitors.GetPickupPersonsAsync(schoolId, studentId, cancellationToken);
        // A failed lookup is answered with 404, unlike the other actions here, which answer
        // failure with 400.
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    /// <summary>
    /// The request is bound from form fields rather than a JSON body, so callers must send
    /// form-encoded or multipart data.
    /// </summary>
    [HttpPost]
    [HasPermission("gate.manage")]
    public async Task<IActionResult> Create(
        Guid schoolId,
        Guid studentId,
        [FromForm] CreatePickupPersonRequest request,
        CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult is not null) return accessResult;

        var result = await _visitors.CreatePickupPersonAsync(schoolId, studentId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>
    /// The person id comes from the route, and studentId is passed alongside it so the service
    /// receives both ids.
    /// </summary>
    [HttpPut("{id:guid}")]
    [HasPermission("gate.manage")]
    public async Task<IActionResult> Update(
        Guid schoolId,
        Guid studentId,
        Guid id,
        [FromForm] UpdatePickupPersonRequest request,
        CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult is not null) return accessResult;

        var result = await _visitors.UpdatePickupPersonAsync(schoolId, studentId, id, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{id:guid}/deactivate")]
    [HasPermission("gate.manage")]
    public async Task<IActionResult> Deactivate(
        Guid schoolId,
        Guid studentId,
        Guid id,
        CancellationToken cancellationToken)
    {
        var accessResult = CheckSchoolAccess(schoolId);
        if (accessResult is not null) return accessResult;

        var result = await _visitors.DeactivatePickupPersonAsync(schoolId, studentId, id, CurrentActor, cancellationToken);
        // Success returns 204 with no body.
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }
}
