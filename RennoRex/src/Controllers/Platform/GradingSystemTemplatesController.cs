/*
 * Exposes create, list, read, update and delete over HTTP for grading system templates, with each
 * action delegating to the injected template service and turning its result into a status code.
 * Create, Update and Delete map a failed result to 400, and GetById maps it to 404, each with the
 * service's error list in an errors field. GetAll returns the service output directly.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.GradingSystemTemplates;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/grading-system-templates")]
[HasPlatformPermission("settings.manage")]
public class GradingSystemTemplatesController : ControllerBase
{
    private readonly IGradingSystemTemplateService _templates;

    public GradingSystemTemplatesController(IGradingSystemTemplateService templates)
    {
        _templates = templates;
    }

    [HttpPost]
    public async Task<IActionResult> Create(
        CreateGradingSystemTemplateRequest request,
        CancellationToken cancellationToken)
    {
        var result = await _templates.CreateAsync(request, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        // On success Data is assumed to be non-null. The 201 response carries a Location pointing
        // at GetById for the new Id and echoes the returned template in the body.
        return CreatedAtAction(nameof(GetById), new { id = result.Data!.Id }, result.Data);
    }

    [HttpGet]
    public async Task<IActionResult> GetAll(CancellationToken cancellationToken)
    {
        var templates = await _templates.GetAllAsync(cancellationToken);
        return Ok(templates);
    }

    /// <summary>
    /// The guid constraint means a malformed id fails route matching and never reaches the service.
    /// </summary>
    [HttpGet("{id:guid}")]
    public async Task<IActionResult> GetById(Guid id, CancellationToken cancellationToken)
    {
        var result = await _templates.GetByIdAsync(id, cancellationToken);
        if (!result.Succeeded)
            return NotFound(new { errors = result.Errors });

        return Ok(result.Data);
    }

    [HttpPut("{id:guid}")]
    public async Task<IActionResult> Update(
        Guid id,
        UpdateGradingSystemTemplateRequest request,
        CancellationToken cancellationToken)
    {
        var result = await _templates.UpdateAsync(id, request, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return Ok(result.Data);
    }

    [HttpDelete("{id:guid}")]
    public async Task<IActionResult> Delete(Guid id, CancellationToken cancellationToken)
    {
        var result = await _templates.DeleteAsync(id, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return NoContent();
    }
}
