/*
 * Exposes create, list, read, update, copy and delete endpoints for one school's fee templates,
 * and each action hands its work to IFeeTemplateService. Every action runs the inherited
 * CheckSchoolAccess first and stops with its response when that response is non-null. The create,
 * update and copy actions take the actor name from the user's Name claim and fall back to the
 * literal "Admin" when the claim is absent. Failures become 400 responses, except a failed
 * GetById, which gives 404.
 */
using System.Security.Claims;
using RalleTo.Application.Common;
using RennoRex.Authorization;
using RalleTo.Application.FeeTemplates;
using RalleTo.Domain.Enums;
using Microsoft.AspNetCore.Mvc;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/fee-templates")]
[RequireFeature(SchoolFeature.FeeManagement)]
public class FeeTemplatesController : SchoolScopedControllerBase
{
    private readonly IFeeTemplateService _templates;

    public FeeTemplatesController(IFeeTemplateService templates)
    {
        _templates = templates;
    }

    /// <summary>
    /// The request is not marked FromForm, unlike expense creation. Success answers 201 with a
    /// Location pointing at GetById for the new Id.
    /// </summary>
    [HttpPost]
    [HasPermission("fees.manage")]
    public async Task<IActionResult> Create(Guid schoolId, CreateFeeTemplateRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        // FindFirstValue yields null when there is no Name claim, so a caller without one is
        // passed to the service as "Admin"; the expense endpoints use CurrentActor instead.
        var actor = User.FindFirstValue(ClaimTypes.Name) ?? "Admin";

        var result = await _templates.CreateAsync(schoolId, request, actor, cancellationToken);

        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return CreatedAtAction(nameof(GetById), new { schoolId, id = result.Data!.Id }, result.Data);
    }

    [HttpGet]
    [HasPermission("fees.view")]
    public async Task<IActionResult> GetAll(
        Guid schoolId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        [FromQuery] string? search = null,
        [FromQuery] Guid? academicYearId = null,
        [FromQuery] Guid? termId = null,
        [FromQuery] bool activeOnly = false,
        CancellationToken cancellationToken = default)
    {
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        // The arguments are positional, and academicYearId and termId are both Guid?, so swapping
        // them would still compile; the order must match the service signature. activeOnly is only
        // true when the caller sets it, and the result is returned whole without checking
        // Succeeded.
        var result = await _templates.GetAllAsync(
            schoolId,
            page,
            pageSize,
            search,
            academicYearId,
            termId,
            activeOnly,
            cancellationToken);

        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    [HasPermission("fees.view")]
    public async Task<IActionResult> GetById(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        var result = await _templates.GetByIdAsync(schoolId, id, cancellationToken);

        // A failed lookup answers 404, unlike the write actions, which answer 400.
        if (!result.Succeeded)
            return NotFound(new { errors = result.Errors });

        return Ok(result.Data);
    }

    [HttpPut("{id:guid}")]
    [HasPermission("fees.manage")]
    public async Task<IActionResult> Update(
        Guid schoolId,
        Guid id,
        UpdateFeeTemplateRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        var actor = User.FindFirstValue(ClaimTypes.Name) ?? "Admin";

        var result = await _templates.UpdateAsync(schoolId, id, request, actor, cancellationToken);

        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return Ok(result.Data);
    }

    /// <summary>
    /// POST to the literal copy segment cannot collide with the id routes, because those require a
    /// GUID. Success answers 200 with the data rather than 201.
    /// </summary>
    [HttpPost("copy")]
    [HasPermission("fees.manage")]
    public async Task<IActionResult> Copy(
        Guid schoolId,
        CopyFeeTemplatesRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        var actor = User.FindFirstValue(ClaimTypes.Name) ?? "Admin";

        var result = await _templates.CopyToYearAsync(schoolId, request, actor, cancellationToken);

        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return Ok(result.Data);
    }

    [HttpDelete("{id:guid}")]
    [HasPermission("fees.manage")]
    public async Task<IActionResult> Delete(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        var result = await _templates.DeleteAsync(schoolId, id, cancellationToken);

        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        // Success answers 204 with no body.
        return NoContent();
    }
}
