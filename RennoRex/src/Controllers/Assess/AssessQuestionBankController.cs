using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Assess;

namespace RennoRex.Controllers.Assess;

/// <summary>The organisation's question bank — the reusable pool of items a sitting selects from.
/// Listing is open to anyone with assess access; adding and
/// removing need the author permission.</summary>
[Route("assess/question-bank")]
[HasPermission("assess.view")]
public class AssessQuestionBankController(IAssessQuestionBankService bank) : AssessScopedControllerBase
{
    /// <summary>List everything in the bank, filtered by kind, search text and/or category.</summary>
    [HttpGet]
    public async Task<IActionResult> List(
        [FromQuery] string? kind,
        [FromQuery] string? search,
        [FromQuery] string? category,
        CancellationToken cancellationToken) =>
        Ok(await bank.ListAsync(CurrentOrganizationId, kind, search, category, cancellationToken));

    /// <summary>Add a bank question.</summary>
    [HttpPost]
    [HasPermission("assess.author")]
    public async Task<IActionResult> Add(SaveBankQuestionRequest request, CancellationToken cancellationToken)
    {
        // The bank entry is scoped to the caller's organisation and stamped with the acting user;
        // both come from claims, never from the request body.
        var result = await bank.AddAsync(CurrentOrganizationId, CurrentUserId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>Remove a question from the bank.</summary>
    [HttpDelete("{id:guid}")]
    [HasPermission("assess.author")]
    public async Task<IActionResult> Delete(Guid id, CancellationToken cancellationToken)
    {
        // Any failure, including an id that belongs to another organisation, is reported as 404
        // rather than 400, so callers cannot tell a foreign id from a missing one.
        var result = await bank.DeleteAsync(CurrentOrganizationId, id, cancellationToken);
        return result.Succeeded ? NoContent() : NotFound(new { errors = result.Errors });
    }
}
