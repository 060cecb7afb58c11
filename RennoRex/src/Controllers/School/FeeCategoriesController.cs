/*
 * Serves one school's fee categories over HTTP, and only while that school has fee management
 * enabled. Each action first runs CheckSchoolAccess on the route's school id and returns its
 * denial response unchanged when it is non-null. Otherwise the action hands the work to the
 * category service and turns its result into a status code: create, update and delete failures
 * become 400, a failed lookup becomes 404, and a successful create becomes 201. Reads need
 * fees.view and changes need fees.manage, except the select list, which needs no permission.
 */
using RalleTo.Application.Common;
using RalleTo.Application.FeeCategories;
using RalleTo.Domain.Enums;
using RennoRex.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/fee-categories")]
[RequireFeature(SchoolFeature.FeeManagement)]
public class FeeCategoriesController : SchoolScopedControllerBase
{
    private readonly IFeeCategoryService _categories;

    public FeeCategoriesController(IFeeCategoryService categories)
    {
        _categories = categories;
    }

    [HttpPost]
    [HasPermission("fees.manage")]
    public async Task<IActionResult> Create(Guid schoolId, CreateFeeCategoryRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        var result = await _categories.CreateAsync(schoolId, request, cancellationToken);

        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        // CreatedAtAction builds the Location header from GetById's route, so the schoolId and id
        // names must match that action's parameters.
        return CreatedAtAction(nameof(GetById), new { schoolId, id = result.Data!.Id }, result.Data);
    }

    /// <summary>
    /// This route carries no HasPermission attribute, so any caller who passes the feature and
    /// school checks can list category options.
    /// </summary>
    [HttpGet("select")]
    public async Task<IActionResult> GetSelect(Guid schoolId, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        // The select items are returned as Ok without any success check, so an empty school yields
        // whatever empty shape the service gives.
        var items = await _categories.GetSelectAsync(schoolId, cancellationToken);
        return Ok(items);
    }

    [HttpGet]
    [HasPermission("fees.view")]
    public async Task<IActionResult> GetAll(
        Guid schoolId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        [FromQuery] string? search = null,
        CancellationToken cancellationToken = default)
    {
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        // Filters go to the service as separate arguments rather than a query object, so adding a
        // filter changes the service signature.
        var result = await _categories.GetAllAsync(schoolId, page, pageSize, search, cancellationToken);
        // Page and page size reach the service unchecked, so zero, negative or very large values
        // are the service's to handle.
        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    [HasPermission("fees.view")]
    public async Task<IActionResult> GetById(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        var result = await _categories.GetByIdAsync(schoolId, id, cancellationToken);

        // Any failed lookup is mapped to 404, not only a missing category.
        if (!result.Succeeded)
            return NotFound(new { errors = result.Errors });

        return Ok(result.Data);
    }

    [HttpPut("{id:guid}")]
    [HasPermission("fees.manage")]
    public async Task<IActionResult> Update(Guid schoolId, Guid id, UpdateFeeCategoryRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        // Any failed update is reported as 400, even when the service fails because the category
        // id does not exist.
        var result = await _categories.UpdateAsync(schoolId, id, request, cancellationToken);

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

        var result = await _categories.DeleteAsync(schoolId, id, cancellationToken);

        // Failed deletes return 400 with the service's errors rather than 404.
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return NoContent();
    }
}
