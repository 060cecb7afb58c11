/*
 * Provides create, select-list, paged list, update and delete endpoints for a school's expense
 * categories. The RequireFeature attribute on the class ties every action to the ExpenseTracking
 * school feature, in addition to each action's own permission. The CheckSchoolAccess test runs
 * before any IExpenseCategoryService call. Write actions are tagged expenses.manage and read
 * actions expenses.view.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Expenses;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/expenses/categories")]
[RequireFeature(SchoolFeature.ExpenseTracking)]
public class ExpenseCategoriesController : SchoolScopedControllerBase
{
    private readonly IExpenseCategoryService _categories;

    public ExpenseCategoriesController(IExpenseCategoryService categories) => _categories = categories;

    [HttpPost]
    [HasPermission("expenses.manage")]
    public async Task<IActionResult> Create(
        Guid schoolId,
        CreateExpenseCategoryRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } forbidden) return forbidden;

        var result = await _categories.CreateAsync(schoolId, request, cancellationToken);
        // Create answers 200 with the created data, unlike Enroll in the enrollments controller,
        // which answers 201.
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>
    /// The literal segment select is not a GUID, so this route can never match the {id:guid} routes
    /// below.
    /// </summary>
    [HttpGet("select")]
    [HasPermission("expenses.view")]
    public async Task<IActionResult> GetSelect(Guid schoolId, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } forbidden) return forbidden;

        // The service's return is sent straight back as 200 with no success check; GetAll below
        // does the same.
        var result = await _categories.GetSelectAsync(schoolId, cancellationToken);
        return Ok(result);
    }

    [HttpGet]
    [HasPermission("expenses.view")]
    public async Task<IActionResult> GetAll(
        Guid schoolId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        [FromQuery] string? search = null,
        CancellationToken cancellationToken = default)
    {
        if (CheckSchoolAccess(schoolId) is { } forbidden) return forbidden;

        // page defaults to 1, pageSize to 20 and search to null, and all three are forwarded
        // without range checks.
        var result = await _categories.GetAllAsync(schoolId, page, pageSize, search, cancellationToken);
        return Ok(result);
    }

    [HttpPut("{id:guid}")]
    [HasPermission("expenses.manage")]
    public async Task<IActionResult> Update(
        Guid schoolId,
        Guid id,
        UpdateExpenseCategoryRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } forbidden) return forbidden;

        var result = await _categories.UpdateAsync(schoolId, id, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpDelete("{id:guid}")]
    [HasPermission("expenses.manage")]
    public async Task<IActionResult> Delete(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } forbidden) return forbidden;

        var result = await _categories.DeleteAsync(schoolId, id, cancellationToken);
        // A successful delete returns 204 with no body.
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }
}
