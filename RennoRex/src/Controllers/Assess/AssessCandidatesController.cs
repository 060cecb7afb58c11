/*
 * Lets staff list, add, generate, change and remove candidates of one sitting, each call scoped to
 * the current organisation id from the base controller. Reading needs assess.view at class level.
 * Every write also carries assess.author and an audit attribute whose last argument matches the
 * route value holding the audited id. Writes go through Respond, so a failed write is a 400 while
 * a failed list is a 404.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RennoRex.Filters;
using RalleTo.Application.Assess;
using RalleTo.Application.Common;

namespace RennoRex.Controllers.Assess;

/// <summary>Candidates of a sitting + seat-code issuance.</summary>
[Route("assess/sittings/{sittingId:guid}/candidates")]
[HasPermission("assess.view")]
public class AssessCandidatesController : AssessScopedControllerBase
{
    private readonly IAssessCandidateService _candidates;

    public AssessCandidatesController(IAssessCandidateService candidates) => _candidates = candidates;

    [HttpGet]
    public async Task<IActionResult> List(Guid sittingId, CancellationToken cancellationToken)
    {
        var result = await _candidates.ListAsync(CurrentOrganizationId, sittingId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpPost]
    [HasPermission("assess.author")]
    [AssessAudit("candidates.added", "Added candidates to a sitting.", "sitting", "sittingId")]
    public async Task<IActionResult> Add(Guid sittingId, AddAssessCandidatesRequest request, CancellationToken cancellationToken)
        => Respond(await _candidates.AddAsync(CurrentOrganizationId, sittingId, request, cancellationToken));

    /// <summary>
    /// Only the requested count reaches the service; this action shares the candidates.added audit
    /// key with Add.
    /// </summary>
    [HttpPost("generate")]
    [HasPermission("assess.author")]
    [AssessAudit("candidates.added", "Made seat codes for a sitting.", "sitting", "sittingId")]
    public async Task<IActionResult> Generate(Guid sittingId, GenerateAssessSeatsRequest request, CancellationToken cancellationToken)
        => Respond(await _candidates.GenerateAsync(CurrentOrganizationId, sittingId, request.Count, cancellationToken));

    [HttpPut("{id:guid}")]
    [HasPermission("assess.author")]
    [AssessAudit("candidate.updated", "Changed a candidate.", "candidate", "id")]
    public async Task<IActionResult> Update(Guid sittingId, Guid id, UpdateAssessCandidateRequest request, CancellationToken cancellationToken)
        => Respond(await _candidates.UpdateAsync(CurrentOrganizationId, sittingId, id, request, cancellationToken));

    [HttpDelete("{id:guid}")]
    [HasPermission("assess.author")]
    [AssessAudit("candidate.removed", "Removed a candidate.", "candidate", "id")]
    public async Task<IActionResult> Remove(Guid sittingId, Guid id, CancellationToken cancellationToken)
        => Respond(await _candidates.RemoveAsync(CurrentOrganizationId, sittingId, id, cancellationToken));

    /// <summary>
    /// Every write service call returns this same result type, so a successful write answers with
    /// the AssessCandidateListDto the service produced.
    /// </summary>
    private IActionResult Respond(Result<AssessCandidateListDto?> result)
        => result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
}
