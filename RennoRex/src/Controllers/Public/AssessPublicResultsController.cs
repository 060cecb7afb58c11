/*
 * Lets anonymous callers fetch an assessment attempt's share card or certificate verification by
 * attempt GUID, returning the sit service's answer as 200.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Assess;
using RennoRex.RateLimiting;

namespace RennoRex.Controllers.Public;

/// <summary>
/// Unauthenticated result card + certificate lookup for the SIT share page.
/// </summary>
[ApiController]
[Route("public/assess")]
[AllowAnonymous]
public class AssessPublicResultsController : ControllerBase
{
    private readonly IAssessSitService _sit;

    public AssessPublicResultsController(IAssessSitService sit)
    {
        _sit = sit;
    }

    /// <summary>
    /// The guid route constraint stops a non-GUID segment from matching this route, and both
    /// lookups share the public-result rate limit.
    /// </summary>
    [HttpGet("result/{attemptId:guid}")]
    [AssessPublicResultRateLimit]
    public async Task<IActionResult> Result(Guid attemptId, CancellationToken cancellationToken)
    {
        var data = await _sit.ShareCardAsync(attemptId, cancellationToken);
        return Ok(data);
    }

    [HttpGet("verify/{attemptId:guid}")]
    [AssessPublicResultRateLimit]
    public async Task<IActionResult> Verify(Guid attemptId, CancellationToken cancellationToken)
    {
        var data = await _sit.VerifyCertificateAsync(attemptId, cancellationToken);
        return Ok(data);
    }
}
