/*
 * Staff endpoints for the sittings of the organisation the caller is working in. Every action
 * passes CurrentOrganizationId to the service, so each call is limited to that one organisation.
 * Every action needs the assess.view permission. Actions that change a sitting also need
 * assess.author and carry an audit attribute. The bin actions are limited to the Admin and Owner
 * roles. Service results become a 200 with their data on success and a 400 with their error list
 * on failure.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RennoRex.Filters;
using RalleTo.Application.Assess;

namespace RennoRex.Controllers.Assess;

/// <summary>Managing an organisation's sittings. Each method is the service
/// call and its required permission.</summary>
[Route("assess/sittings")]
[HasPermission("assess.view")]
public class AssessSittingsController : AssessScopedControllerBase
{
    /// <summary>
    /// Holds the sitting records. Every action except Preview uses it.
    /// </summary>
    private readonly IAssessSittingService _sittings;
    /// <summary>
    /// Used only by Preview, which builds the room as candidates see it.
    /// </summary>
    private readonly IAssessSitService _sit;

    public AssessSittingsController(IAssessSittingService sittings, IAssessSitService sit)
    {
        _sittings = sittings;
        _sit = sit;
    }

    /// <summary>A sitting's room as candidates will see it, for staff to
    /// preview.</summary>
    [HttpGet("{id:guid}/preview")]
    public async Task<IActionResult> Preview(Guid id, CancellationToken cancellationToken)
    {
        var outcome = await _sit.PreviewAsync(CurrentOrganizationId, id, cancellationToken);
        // Any failed preview becomes a 404, whatever Status the outcome carries.
        return outcome.Ok ? Ok(outcome.Data) : NotFound(new { errors = outcome.Errors });
    }

    [HttpGet]
    public async Task<IActionResult> List(CancellationToken cancellationToken)
        => Ok(await _sittings.ListAsync(CurrentOrganizationId, cancellationToken));

    [HttpGet("school-classes")]
    public async Task<IActionResult> SchoolClasses(CancellationToken cancellationToken)
        => Ok(await _sittings.GetSchoolClassesAsync(CurrentOrganizationId, cancellationToken));

    [HttpGet("{id:guid}")]
    public async Task<IActionResult> Get(Guid id, CancellationToken cancellationToken)
    {
        var dto = await _sittings.GetAsync(CurrentOrganizationId, id, cancellationToken);
        // A null result gives a bare 404 with no errors body.
        return dto == null ? NotFound() : Ok(dto);
    }

    [HttpPost]
    [HasPermission("assess.author")]
    [AssessAudit("sitting.created", "Created a sitting.")]
    public async Task<IActionResult> Create([FromBody] SaveAssessSittingRequest request, CancellationToken cancellationToken)
    {
        // Create passes CurrentUserId and Update does not, so only new sittings are tied to the
        // user making the request.
        var result = await _sittings.CreateAsync(CurrentOrganizationId, CurrentUserId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : Failure(result.Errors);
    }

    [HttpPut("{id:guid}")]
    [HasPermission("assess.author")]
    [AssessAudit("sitting.saved", "Saved changes to a sitting.", "sitting", "id")]
    public async Task<IActionResult> Update(Guid id, [FromBody] SaveAssessSittingRequest request, CancellationToken cancellationToken)
    {
        var result = await _sittings.UpdateAsync(CurrentOrganizationId, id, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : Failure(result.Errors);
    }

    [HttpPost("{id:guid}/duplicate")]
    [HasPermission("assess.author")]
    [AssessAudit("sitting.created", "Copied a sitting.", "sitting", "id")]
    public async Task<IActionResult> Duplicate(Guid id, CancellationToken cancellationToken)
    {
        // The copy is made with the caller's user id and the current organisation, so it is a new
        // sitting like one from Create.
        var result = await _sittings.DuplicateAsync(CurrentOrganizationId, CurrentUserId, id, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : Failure(result.Errors);
    }

    [HttpPost("{id:guid}/publish")]
    [HasPermission("assess.author")]
    [AssessAudit("sitting.published", "Published a sitting.", "sitting", "id")]
    public async Task<IActionResult> Publish(Guid id, CancellationToken cancellationToken)
    {
        var result = await _sittings.PublishAsync(CurrentOrganizationId, id, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : Failure(result.Errors);
    }

    [HttpPost("{id:guid}/close")]
    [HasPermission("assess.author")]
    [AssessAudit("sitting.closed", "Closed a sitting.", "sitting", "id")]
    public async Task<IActionResult> Close(Guid id, CancellationToken cancellationToken)
    {
        var result = await _sittings.CloseAsync(CurrentOrganizationId, id, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : Failure(result.Errors);
    }

    [HttpDelete("{id:guid}")]
    [HasPermission("assess.author")]
    [AssessAudit("sitting.deleted", "Deleted a sitting.", "sitting", "id")]
    public async Task<IActionResult> Delete(Guid id, CancellationToken cancellationToken)
    {
        // A caller in the Admin or Owner role gets true. Everyone else gets false, and DeleteAsync
        // decides what that allows.
        bool canDeleteAny = User.IsInRole("Admin") || User.IsInRole("Owner");
        var result = await _sittings.DeleteAsync(CurrentOrganizationId, id, canDeleteAny, cancellationToken);
        // Success gives a 204 with no body, because a deleted sitting has no data to return.
        // Restore and DeleteForever do the same.
        return result.Succeeded ? NoContent() : Failure(result.Errors);
    }

    [HttpGet("bin")]
    [Authorize(Roles = "Admin,Owner")]
    public async Task<IActionResult> Bin(CancellationToken cancellationToken)
        => Ok(await _sittings.BinAsync(CurrentOrganizationId, cancellationToken));

    [HttpPost("{id:guid}/restore")]
    [Authorize(Roles = "Admin,Owner")]
    [AssessAudit("sitting.restored", "Restored a sitting from the bin.", "sitting", "id")]
    public async Task<IActionResult> Restore(Guid id, CancellationToken cancellationToken)
    {
        var result = await _sittings.RestoreAsync(CurrentOrganizationId, id, cancellationToken);
        return result.Succeeded ? NoContent() : Failure(result.Errors);
    }

    /// <summary>
    /// The bin/ prefix keeps this route apart from DELETE {id}, which goes through DeleteAsync and
    /// the role check.
    /// </summary>
    [HttpDelete("bin/{id:guid}")]
    [Authorize(Roles = "Admin,Owner")]
    [AssessAudit("sitting.deleted-forever", "Deleted a sitting for good.", "sitting", "id")]
    public async Task<IActionResult> DeleteForever(Guid id, CancellationToken cancellationToken)
    {
        var result = await _sittings.DeleteForeverAsync(CurrentOrganizationId, id, cancellationToken);
        return result.Succeeded ? NoContent() : Failure(result.Errors);
    }

    /// <summary>
    /// Every service failure becomes a 400, whatever the cause, with the errors passed through as
    /// an errors array.
    /// </summary>
    private IActionResult Failure(string[] errors) => BadRequest(new { errors });
}
