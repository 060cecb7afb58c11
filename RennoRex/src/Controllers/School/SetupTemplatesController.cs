/*
 * Serves shared subject and grading-system templates from the setup service to signed-in callers.
 * The route carries no school id, so neither action runs a school access check, and both return
 * the service's output as-is with 200.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Setup;

namespace RennoRex.Controllers.School;

[ApiController]
[Authorize]
[Route("setup")]
public class SetupTemplatesController : ControllerBase
{
    private readonly ISchoolSetupService _setup;

    public SetupTemplatesController(ISchoolSetupService setup)
    {
        _setup = setup;
    }

    // Any authenticated user; not gated behind school.manage.
    [HttpGet("subjects")]
    public async Task<IActionResult> GetSubjectTemplates(CancellationToken cancellationToken)
    {
        // The cancellation token is the only input; nothing from the caller shapes the query.
        var subjects = await _setup.GetSubjectTemplatesAsync(cancellationToken);
        return Ok(subjects);
    }

    // Authenticated-only, not behind school.manage.
    [HttpGet("grading")]
    public async Task<IActionResult> GetGradingSystemTemplates(CancellationToken cancellationToken)
    {
        var systems = await _setup.GetGradingSystemTemplatesAsync(cancellationToken);
        return Ok(systems);
    }
}
