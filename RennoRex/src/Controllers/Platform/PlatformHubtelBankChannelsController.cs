/*
 * Maintains the list of bank channel entries with create, list, get and update endpoints. The
 * class-level settings.manage permission covers every action. Create answers 201 with a Location
 * pointing at GetById. GetById turns a failed result into 404, while Update turns any failure into
 * 400 with the service's errors.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.HubtelBankChannels;

namespace RennoRex.Controllers.Platform;

/// <summary>
/// Manages the catalogue of Hubtel banking-channel codes and labels.
/// </summary>
[ApiController]
[Route("platform/hubtel-bank-channels")]
[HasPlatformPermission("settings.manage")]
public class PlatformHubtelBankChannelsController : ControllerBase
{
    private readonly IHubtelBankChannelService _channels;

    public PlatformHubtelBankChannelsController(IHubtelBankChannelService channels) => _channels = channels;

    [HttpPost]
    public async Task<IActionResult> Create(CreateHubtelBankChannelRequest request, CancellationToken cancellationToken)
    {
        var result = await _channels.CreateAsync(request, cancellationToken);
        // On success the new Id fills the GetById route to build the Location header. The
        // null-forgiving Data relies on a succeeded result always carrying data.
        return result.Succeeded
            ? CreatedAtAction(nameof(GetById), new { id = result.Data!.Id }, result.Data)
            : BadRequest(new { errors = result.Errors });
    }

    [HttpGet]
    public async Task<IActionResult> GetAll(CancellationToken cancellationToken)
    {
        var channels = await _channels.GetAllAsync(cancellationToken);
        return Ok(channels);
    }

    [HttpGet("{id:guid}")]
    public async Task<IActionResult> GetById(Guid id, CancellationToken cancellationToken)
    {
        var result = await _channels.GetByIdAsync(id, cancellationToken);
        // Any failure from the service is reported as not found, whatever its cause.
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpPut("{id:guid}")]
    public async Task<IActionResult> Update(Guid id, UpdateHubtelBankChannelRequest request, CancellationToken cancellationToken)
    {
        var result = await _channels.UpdateAsync(id, request, cancellationToken);
        // Unlike GetById, a failure here is always 400, even when the id does not exist.
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }
}
