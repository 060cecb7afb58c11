/*
 * Lets a signed-in parent register a push device or deactivate one by id. Every call is scoped to
 * the parent id taken from the NameIdentifier claim of the portal cookie principal.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.PushNotifications;

namespace RennoRex.Controllers.Public;

// The parent portal's push-device surface — register or un-register this
// device's FCM token. Authenticated via the portal cookie scheme and scoped to
// the calling parent.
[ApiController]
[Route("parent/push-devices")]
[Authorize(AuthenticationSchemes = "renvovex.portal")]
public class ParentPushDevicesController : ControllerBase
{
    private readonly IPushDeviceService _pushDevices;

    public ParentPushDevicesController(IPushDeviceService pushDevices) => _pushDevices = pushDevices;

    /// <summary>
    /// Guid.Parse throws if the claim is missing or not a GUID. With the class-level Authorize,
    /// only authenticated portal principals reach this property.
    /// </summary>
    private Guid CurrentParentId
        => Guid.Parse(User.FindFirstValue(ClaimTypes.NameIdentifier)!);

    [HttpPost]
    public async Task<IActionResult> Register(
        RegisterPushDeviceRequest request, CancellationToken cancellationToken)
    {
        // The service receives the parent id from the claim, not from the request body.
        var device = await _pushDevices.RegisterForParentAsync(CurrentParentId, request, cancellationToken);
        return Ok(device);
    }

    [HttpDelete("{id:guid}")]
    public async Task<IActionResult> Deactivate(Guid id, CancellationToken cancellationToken)
    {
        var result = await _pushDevices.DeactivateForParentAsync(CurrentParentId, id, cancellationToken);
        // A failed deactivation returns 404 together with the service's error list.
        return result.Succeeded ? NoContent() : NotFound(new { errors = result.Errors });
    }
}
