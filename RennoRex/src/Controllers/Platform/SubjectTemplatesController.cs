/*
 * Serves create, read, update and delete endpoints for subject templates, each forwarding to
 * ISubjectTemplateService behind the class-level settings.manage permission. Failed creates,
 * updates and deletes return 400 with the errors, a failed GetById returns 404, and GetAll returns
 * the service's list directly.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.SubjectTemplates;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/subject-templates")]
[HasPlatformPermission("settings.manage")]
public class SubjectTemplatesController(ISubjectTemplateService subjectTemplates) : ControllerBase
{
    private readonly ISubjectTemplateService _subjectTemplates = subjectTemplates;

    [HttpPost]
    public async Task<IActionResult> Create(CreateSubjectTemplateRequest request, CancellationToken cancellationToken)
    {
        var result = await _subjectTemplates.CreateAsync(request, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });
        // Data is assumed present once Succeeded is true; its Id fills the Location header
        // pointing at GetById.
        return CreatedAtAction(nameof(GetById), new { id = result.Data!.Id }, result.Data);
    }

    [HttpGet]
    public async Task<IActionResult> GetAll(CancellationToken cancellationToken)
    {
        var items = await _subjectTemplates.GetAllAsync(cancellationToken);
        return Ok(items);
    }

    [HttpGet("{id:guid}")]
    public async Task<IActionResult> GetById(Guid id, CancellationToken cancellationToken)
    {
        var result = await _subjectTemplates.GetByIdAsync(id, cancellationToken);
        if (!result.Succeeded)
            return NotFound(new { errors = result.Errors });
        return Ok(result.Data);
    }

    [HttpPut("{id:guid}")]
    public async Task<IActionResult> Update(Guid id, UpdateSubjectTemplateRequest request, CancellationToken cancellationToken)
    {
        // Any failure, including an unknown id, maps to 400 here, whereas GetById maps failure to
        // 404.
        var result = await _subjectTemplates.UpdateAsync(id, request, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });
        return Ok(result.Data);
    }

    [HttpDelete("{id:guid}")]
    public async Task<IActionResult> Delete(Guid id, CancellationToken cancellationToken)
    {
        // A failed delete, whatever its cause, returns 400 with the errors instead of 404.
        var result = await _subjectTemplates.DeleteAsync(id, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });
        return NoContent();
    }
}
