/*
 * Exposes a school's grading systems over HTTP for listing, fetching, creating directly or by
 * cloning a template, updating, promoting to default and deleting. Every action runs in the same
 * order: it checks access to the route's schoolId through the base class's CheckSchoolAccess,
 * returns any denial unchanged, then delegates to the injected grading-system service and turns
 * its result into a response. Failed results become a body of errors, sent as 404 for the lookup
 * by id and 400 everywhere else. Successes return the data, a 201 pointing at GetById, or 204 for
 * delete.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Common;
using RalleTo.Application.GradingSystems;

namespace RennoRex.Controllers.School;

/// <summary>
/// HTTP surface for a school's custom grading systems.
///
/// <para><b>Permissions:</b> grading-system CRUD is an admin operation, so
/// every endpoint, including the default-system endpoint, is gated on
/// <c>grading.manage</c>.</para>
///
/// <para><b>Templates:</b> <see cref="CreateFromTemplate"/> copies a template
/// into the school as an editable clone. Schools that want a custom system
/// POST to <see cref="Create"/> directly.</para>
/// </summary>
[Route("school/{schoolId:guid}/grading-systems")]
public class GradingSystemsController : SchoolScopedControllerBase
{
    /// <summary>
    /// The only dependency and the only state the controller holds; rules and persistence live
    /// behind it, so this class just maps outcomes to status codes.
    /// </summary>
    private readonly IGradingSystemService _systems;

    public GradingSystemsController(IGradingSystemService systems)
    {
        _systems = systems;
    }

    /// <summary>GET /api/v1/school/{schoolId}/grading-systems</summary>
    [HttpGet]
    [HasPermission("grading.manage")]
    public async Task<IActionResult> GetAll(Guid schoolId, CancellationToken cancellationToken)
    {
        // Runs before any service call, so a caller cannot read or change another school's systems
        // by putting its id in the URL; a non-null denial is returned as is.
        var denial = CheckSchoolAccess(schoolId);
        if (denial != null) return denial;

        var systems = await _systems.GetAllAsync(schoolId, cancellationToken);
        return Ok(systems);
    }

    /// <summary>GET /api/v1/school/{schoolId}/grading-systems/{id}</summary>
    [HttpGet("{id:guid}")]
    [HasPermission("grading.manage")]
    public async Task<IActionResult> GetById(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var denial = CheckSchoolAccess(schoolId);
        if (denial != null) return denial;

        var result = await _systems.GetByIdAsync(schoolId, id, cancellationToken);
        // Any failure here, whatever its cause, becomes 404 rather than the 400 used by the write
        // endpoints.
        if (!result.Succeeded)
            return NotFound(new { errors = result.Errors });

        return Ok(result.Data);
    }

    /// <summary>
    /// POST /api/v1/school/{schoolId}/grading-systems/from-template/{templateId}.
    /// Clones a template into the school as an editable copy.
    /// </summary>
    [HttpPost("from-template/{templateId:guid}")]
    [HasPermission("grading.manage")]
    public async Task<IActionResult> CreateFromTemplate(
        Guid schoolId, Guid templateId, CancellationToken cancellationToken)
    {
        var denial = CheckSchoolAccess(schoolId);
        if (denial != null) return denial;

        var result = await _systems.CreateFromTemplateAsync(schoolId, templateId, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        // The 201 Location header is built from the GetById route with this schoolId and the new
        // system's id; Data is dereferenced with the assumption that it is non-null whenever
        // Succeeded is true.
        return CreatedAtAction(nameof(GetById), new { schoolId, id = result.Data!.Id }, result.Data);
    }

    /// <summary>POST /api/v1/school/{schoolId}/grading-systems</summary>
    [HttpPost]
    [HasPermission("grading.manage")]
    public async Task<IActionResult> Create(
        Guid schoolId, CreateGradingSystemRequest request, CancellationToken cancellationToken)
    {
        var denial = CheckSchoolAccess(schoolId);
        if (denial != null) return denial;

        var result = await _systems.CreateAsync(schoolId, request, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        // Same response shape as the template path, so clients can treat both kinds of creation
        // alike.
        return CreatedAtAction(nameof(GetById), new { schoolId, id = result.Data!.Id }, result.Data);
    }

    /// <summary>PUT /api/v1/school/{schoolId}/grading-systems/{id}</summary>
    [HttpPut("{id:guid}")]
    [HasPermission("grading.manage")]
    public async Task<IActionResult> Update(
        Guid schoolId, Guid id, UpdateGradingSystemRequest request, CancellationToken cancellationToken)
    {
        var denial = CheckSchoolAccess(schoolId);
        if (denial != null) return denial;

        // A failed update, including one for an id that does not exist, comes back as 400 here,
        // not 404.
        var result = await _systems.UpdateAsync(schoolId, id, request, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return Ok(result.Data);
    }

    /// <summary>
    /// POST /api/v1/school/{schoolId}/grading-systems/{id}/default. Promotes
    /// the supplied system to be the school's default.
    /// </summary>
    [HttpPost("{id:guid}/default")]
    [HasPermission("grading.manage")]
    public async Task<IActionResult> SetDefault(
        Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var denial = CheckSchoolAccess(schoolId);
        if (denial != null) return denial;

        // Deciding which system stops being the default happens inside the service, not in this
        // controller.
        var result = await _systems.SetDefaultAsync(schoolId, id, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return Ok(result.Data);
    }

    /// <summary>DELETE /api/v1/school/{schoolId}/grading-systems/{id}</summary>
    [HttpDelete("{id:guid}")]
    [HasPermission("grading.manage")]
    public async Task<IActionResult> Delete(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var denial = CheckSchoolAccess(schoolId);
        if (denial != null) return denial;

        var result = await _systems.DeleteAsync(schoolId, id, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        // A successful delete returns 204 with no body, so the client gets nothing back describing
        // what was removed.
        return NoContent();
    }
}
