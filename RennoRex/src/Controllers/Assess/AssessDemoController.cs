/*
 * Starts a demo for an anonymous caller who has passed the Turnstile filter, handing the service
 * the request and the caller's remote address.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Filters;
using RalleTo.Application.Assess;

namespace RennoRex.Controllers.Assess;

/// <summary>
/// Public, Turnstile-gated demo bootstrap.
/// </summary>
[ApiController]
[AllowAnonymous]
[Route("assess/demo")]
public class AssessDemoController : ControllerBase
{
    private readonly IAssessDemoService _demo;

    public AssessDemoController(IAssessDemoService demo) => _demo = demo;

    [HttpPost]
    [VerifyTurnstile]
    public async Task<IActionResult> Generate(AssessDemoRequest request, CancellationToken cancellationToken)
    {
        // When the connection has no remote address, the literal "unknown" is sent, so the service
        // always gets a string.
        var ip = HttpContext.Connection.RemoteIpAddress?.ToString() ?? "unknown";
        var result = await _demo.GenerateAsync(request, ip, cancellationToken);
        return Ok(result);
    }
}
