/*
 * Exposes HTTP endpoints for one school's expenses, and each action hands its work to
 * IExpenseService after the same access gate. Every action first calls the inherited
 * CheckSchoolAccess and returns that result unchanged if it is non-null, so the service is only
 * reached for an allowed school. Query-string filters are gathered into an ExpenseQuery for the
 * listing, the summary and both exports, while the write actions take form data. Service failures
 * become 400 responses, except a failed lookup by id, which becomes 404.
 */
using RalleTo.Application.Common;
using RalleTo.Application.Expenses;
using RalleTo.Domain.Enums;
using RennoRex.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace RennoRex.Controllers.School;

/// <summary>
/// The :guid constraint means a schoolId that is not a GUID matches none of these routes, so no
/// action runs for it.
/// </summary>
[Route("school/{schoolId:guid}/expenses")]
[RequireFeature(SchoolFeature.ExpenseTracking)]
public class ExpensesController : SchoolScopedControllerBase
{
    private readonly IExpenseService _expenses;

    public ExpensesController(IExpenseService expenses)
    {
        _expenses = expenses;
    }

    /// <summary>
    /// The request is bound from form fields, not a JSON body, and CurrentActor from the base
    /// controller is passed to the service. Success answers 201 with a Location built from GetById,
    /// schoolId and the new Id; Data is assumed non-null whenever Succeeded is true.
    /// </summary>
    [HttpPost]
    [HasPermission("expenses.manage")]
    public async Task<IActionResult> Create(Guid schoolId, [FromForm] CreateExpenseRequest request, CancellationToken cancellationToken)
    {
        // A non-null value here is already a complete response, and it is returned before any
        // query is built or service is called.
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        var result = await _expenses.CreateAsync(schoolId, request, CurrentActor, cancellationToken);

        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return CreatedAtAction(nameof(GetById), new { schoolId, id = result.Data!.Id }, result.Data);
    }

    [HttpGet]
    [HasPermission("expenses.view")]
    public async Task<IActionResult> GetAll(
        Guid schoolId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        [FromQuery] Guid? expenseCategoryId = null,
        [FromQuery] DateOnly? from = null,
        [FromQuery] DateOnly? to = null,
        [FromQuery] string? search = null,
        CancellationToken cancellationToken = default)
    {
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        // Paging values are copied without any range check, so a page of 0 or a negative pageSize
        // reaches the service unchanged.
        var query = new ExpenseQuery
        {
            Page = page,
            PageSize = pageSize,
            ExpenseCategoryId = expenseCategoryId,
            From = from,
            To = to,
            Search = search
        };

        var result = await _expenses.GetAllAsync(schoolId, query, cancellationToken);
        // The whole service result is serialized, not only its Data, and Succeeded is not
        // inspected, so this always answers 200.
        return Ok(result);
    }

    [HttpGet("export")]
    [HasPermission("expenses.view")]
    public async Task<IActionResult> Export(
        Guid schoolId,
        [FromQuery] Guid? expenseCategoryId = null,
        [FromQuery] DateOnly? from = null,
        [FromQuery] DateOnly? to = null,
        [FromQuery] string? search = null,
        [FromQuery] List<Guid>? ids = null,
        CancellationToken cancellationToken = default)
    {
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        // Page and PageSize are not set, so they keep ExpenseQuery's own defaults; Ids is bound
        // from repeated keys such as ids=a&ids=b.
        var query = new ExpenseQuery
        {
            ExpenseCategoryId = expenseCategoryId,
            From = from,
            To = to,
            Search = search,
            Ids = ids
        };

        var result = await _expenses.ExportAsync(schoolId, query, cancellationToken);

        // Unlike GetAll, this result is checked: success returns only Data, and failure returns a
        // 400 with the errors.
        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { errors = result.Errors });
    }

    [HttpGet("export-pdf")]
    [HasPermission("expenses.view")]
    public async Task<IActionResult> ExportPdf(
        Guid schoolId,
        [FromQuery] Guid? expenseCategoryId = null,
        [FromQuery] DateOnly? from = null,
        [FromQuery] DateOnly? to = null,
        [FromQuery] string? search = null,
        [FromQuery] List<Guid>? ids = null,
        CancellationToken cancellationToken = default)
    {
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        // Built exactly like Export's query; the two actions differ only in which service method
        // produces the output.
        var query = new ExpenseQuery
        {
            ExpenseCategoryId = expenseCategoryId,
            From = from,
            To = to,
            Search = search,
            Ids = ids
        };

        var result = await _expenses.ExportPdfAsync(schoolId, query, cancellationToken);

        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { errors = result.Errors });
    }

    [HttpGet("summary")]
    [HasPermission("expenses.view")]
    public async Task<IActionResult> GetSummary(
        Guid schoolId,
        [FromQuery] Guid? expenseCategoryId = null,
        [FromQuery] DateOnly? from = null,
        [FromQuery] DateOnly? to = null,
        [FromQuery] string? search = null,
        CancellationToken cancellationToken = default)
    {
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        // The summary takes the listing filters but neither paging nor Ids.
        var query = new ExpenseQuery
        {
            ExpenseCategoryId = expenseCategoryId,
            From = from,
            To = to,
            Search = search
        };

        var result = await _expenses.GetSummaryAsync(schoolId, query, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    [HasPermission("expenses.view")]
    public async Task<IActionResult> GetById(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        var result = await _expenses.GetByIdAsync(schoolId, id, cancellationToken);

        // A failed lookup maps to 404 here, whereas Update and Delete map any failure to 400.
        if (!result.Succeeded)
            return NotFound(new { errors = result.Errors });

        return Ok(result.Data);
    }

    [HttpPut("{id:guid}")]
    [HasPermission("expenses.manage")]
    public async Task<IActionResult> Update(Guid schoolId, Guid id, [FromForm] UpdateExpenseRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        // Unlike Create, no actor is passed to the service here.
        var result = await _expenses.UpdateAsync(schoolId, id, request, cancellationToken);

        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return Ok(result.Data);
    }

    [HttpDelete("{id:guid}")]
    [HasPermission("expenses.manage")]
    public async Task<IActionResult> Delete(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied)
            return denied;

        var result = await _expenses.DeleteAsync(schoolId, id, cancellationToken);

        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return NoContent();
    }
}
