/*
 * Reads and upserts a school's coursework assessment weights through IAssessmentWeightService,
 * with the shared CheckSchoolAccess gate run at the start of each action.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.AssessmentWeights;

namespace RennoRex.Controllers.School;

// ---------------------------------------------------------------------------
// SCHOOL SCOPE - coursework assessment weights

[Route("school/{schoolId:guid}/assessment-weight")]
public class AssessmentWeightController : SchoolScopedControllerBase
{
    private readonly IAssessmentWeightService _weights;

    public AssessmentWeightController(IAssessmentWeightService weights)
    {
        _weights = weights;
    }

    [HttpGet]
    [HasPermission("assessments.view")]
    public async Task<IActionResult> Get(Guid schoolId, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;

        var result = await _weights.GetAsync(schoolId, cancellationToken);
        // A failed read is treated as not found and returns 404 with the errors, not 400.
        if (!result.Succeeded) return NotFound(new { result.Errors });

        return Ok(result.Data);
    }

    /// <summary>
    /// PUT creates or replaces the weights and needs academics.manage, a different permission from
    /// the assessments.view required to read them. Failures return 400.
    /// </summary>
    [HttpPut]
    [HasPermission("academics.manage")]
    public async Task<IActionResult> Upsert(
        Guid schoolId,
        UpsertAssessmentWeightRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;

        var result = await _weights.UpsertAsync(schoolId, request, cancellationToken);
        if (!result.Succeeded) return BadRequest(new { result.Errors });

        return Ok(result.Data);
    }
}
