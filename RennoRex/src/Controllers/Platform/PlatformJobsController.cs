/*
 * Exposes two owner-only endpoints over the platform jobs service: one lists the jobs and one runs
 * the chosen jobs at once. Both actions first call RequireOwner, so holding the class-level
 * platform authorization is not enough to reach the service.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Common;
using RalleTo.Application.PlatformJobs;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/jobs")]
[RennoRex.Authorization.AuthorizePlatform]
public class PlatformJobsController : ControllerBase
{
    private readonly IPlatformJobsService _jobs;

    public PlatformJobsController(IPlatformJobsService jobs)
    {
        _jobs = jobs;
    }
    /// <summary>
    /// Returns null to mean "allowed", so callers must return any non-null result. The comparison
    /// ignores case, so "True" passes, while a missing claim gives null and is refused with 403.
    /// </summary>
    private IActionResult? RequireOwner() =>
        string.Equals(User.FindFirstValue("platform_is_owner"), "true", StringComparison.OrdinalIgnoreCase)
            ? null
            : Forbid();

    /// <summary>Lists the platform background jobs Renvovex runs for the whole platform.</summary>
    [HttpGet]
    public async Task<IActionResult> GetAll(CancellationToken cancellationToken)
    {
        var blocked = RequireOwner();
        if (blocked is not null) return blocked;
        return Ok(await _jobs.GetAllAsync(cancellationToken));
    }

    /// <summary>Runs the selected jobs right now.</summary>
    [HttpPost("run")]
    public IActionResult Run([FromBody] RunPlatformJobsRequest request)
    {
        var blocked = RequireOwner();
        if (blocked is not null) return blocked;
        // An empty id list is rejected with 400 before the service is called; otherwise the
        // service's result is returned with 200.
        if (request.JobIds.Count == 0)
            return BadRequest(new { errors = new[] { "Select at least one job to run." } });

        return Ok(_jobs.Run(request.JobIds));
    }
}
