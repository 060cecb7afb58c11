/*
 * Lets holders of the settings.manage platform permission read every platform setting as one map
 * and write one key at a time, both through the app-information service that the public
 * controllers also read their LandingPageToken from.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Common;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/app-information")]
[HasPlatformPermission("settings.manage")]
public class AppInformationController : ControllerBase
{
    private readonly IAppInformationService _appInfo;

    public AppInformationController(IAppInformationService appInfo)
    {
        _appInfo = appInfo;
    }

    /// <summary>
    /// All platform settings as a key → value map.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> GetAll(CancellationToken cancellationToken)
    {
        var result = await _appInfo.GetAllAsync(cancellationToken);
        return Ok(result);
    }

    public record SetRequest(string Key, string? Value);

    /// <summary>
    /// Sets a single platform setting.
    /// </summary>
    [HttpPut]
    public async Task<IActionResult> Set(SetRequest request, CancellationToken cancellationToken)
    {
        // Blank or whitespace-only keys are rejected with 400 before the service is called.
        if (string.IsNullOrWhiteSpace(request.Key))
            return BadRequest(new { error = "Key is required" });

        // The key is trimmed, so " Theme " and "Theme" address the same setting; the value is
        // passed as given, including null.
        await _appInfo.SetAsync(request.Key.Trim(), request.Value, cancellationToken);
        return NoContent();
    }
}
