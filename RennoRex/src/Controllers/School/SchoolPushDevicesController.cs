/*
 * Lets a school user signed in with the renvovex.desk scheme register a push device or deactivate
 * one by id. Both actions read the user id from the NameIdentifier claim and pass it to the
 * push-device service along with the request data.
 */
using System;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.PushNotifications;

namespace RennoRex.Controllers.School;

[ApiController]
[Route("school/push-devices")]
[Authorize(AuthenticationSchemes = "renvovex.desk")]
public class SchoolPushDevicesController : ControllerBase
{
    private readonly IPushDeviceService _pushDevices;

    public SchoolPushDevicesController(IPushDeviceService pushDevices)
    {
        _pushDevices = pushDevices;
    }

    /// <summary>
    /// Assumes the claim is present and holds a Guid; otherwise Guid.Parse throws instead of the
    /// action returning 401.
    /// </summary>
    private Guid CurrentSchoolUserId =>
        Guid.Parse(User.FindFirstValue(ClaimTypes.NameIdentifier)!);

    [HttpPost]
    public async Task<IActionResult> Register(RegisterPushDeviceRequest request, CancellationToken cancellationToken)
    {
        var device = await _pushDevices.RegisterForSchoolUserAsync(CurrentSchoolUserId, request, cancellationToken);
        return Ok(device);
    }

    [HttpDelete("{id:guid}")]
    public async Task<IActionResult> Deactivate(Guid id, CancellationToken cancellationToken)
    {
        var result = await _pushDevices.DeactivateForSchoolUserAsync(CurrentSchoolUserId, id, cancellationToken);
        // Any failure reported by the service is answered as 404 carrying the service's errors.
        if (!result.Succeeded) return NotFound(new { errors = result.Errors });
        return NoContent();
    }
}
