/*
 * Serves administration endpoints that manage status components, manual overrides and incidents
 * through IStatusPageService. The class-level permission attribute applies to every action. Each
 * write that succeeds is followed by IPublicStatusCache.InvalidateAsync, so the public view is
 * rebuilt from current data. A failed write returns 400 with the errors and leaves the cache as it
 * was. Reads never touch the cache. The acting admin's id comes from the NameIdentifier claim and
 * is passed to the override, incident-opening and incident-update calls.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RennoRex.Caching;
using RalleTo.Application.StatusPage;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/status-page")]
[HasPlatformPermission("status-page.manage")]
public class StatusPageController(IStatusPageService statusPage, IPublicStatusCache cache) : ControllerBase
{
    private readonly IStatusPageService _statusPage = statusPage;
    private readonly IPublicStatusCache _cache = cache;

    /// <summary>
    /// A missing claim or one that is not a GUID yields Guid.Empty instead of throwing, and that
    /// value is then passed on as the acting admin.
    /// </summary>
    private Guid CurrentPlatformAdminId
        => Guid.TryParse(User.FindFirstValue(ClaimTypes.NameIdentifier), out var id) ? id : Guid.Empty;

    [HttpGet("components")]
    public async Task<IActionResult> GetComponents(CancellationToken cancellationToken)
    {
        var components = await _statusPage.GetComponentsAsync(cancellationToken);
        return Ok(components);
    }

    [HttpGet("known-worker-names")]
    public async Task<IActionResult> GetKnownWorkerNames(CancellationToken cancellationToken)
    {
        var names = await _statusPage.GetKnownWorkerNamesAsync(cancellationToken);
        return Ok(names);
    }

    [HttpPost("components")]
    public async Task<IActionResult> CreateComponent(
        [FromBody] UpsertStatusComponentDto dto,
        CancellationToken cancellationToken)
    {
        // The same DTO type serves create and update; on create, no id is supplied by the caller.
        var result = await _statusPage.CreateComponentAsync(dto, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { message = "Validation error.", errors = result.Errors });

        // Invalidation happens only after a successful create, so a rejected DTO leaves the cached
        // public status untouched.
        await _cache.InvalidateAsync(cancellationToken);
        // No route values are given and the target is the component list action, so the Location
        // header points at the list, not at the new component.
        return CreatedAtAction(nameof(GetComponents), new { }, result.Data);
    }

    [HttpPut("components/{id:guid}")]
    public async Task<IActionResult> UpdateComponent(
        [FromRoute] Guid id,
        [FromBody] UpsertStatusComponentDto dto,
        CancellationToken cancellationToken)
    {
        var result = await _statusPage.UpdateComponentAsync(id, dto, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { message = "Validation error.", errors = result.Errors });

        await _cache.InvalidateAsync(cancellationToken);
        return Ok(result.Data);
    }

    [HttpDelete("components/{id:guid}")]
    public async Task<IActionResult> DeleteComponent(
        [FromRoute] Guid id,
        CancellationToken cancellationToken)
    {
        // No result is inspected here; the cache is invalidated and 204 returned whenever the
        // delete call completes without throwing.
        await _statusPage.DeleteComponentAsync(id, cancellationToken);
        await _cache.InvalidateAsync(cancellationToken);
        return NoContent();
    }

    [HttpPut("components/{id:guid}/override")]
    public async Task<IActionResult> SetManualOverride(
        [FromRoute] Guid id,
        [FromBody] SetManualOverrideDto dto,
        CancellationToken cancellationToken)
    {
        // The admin id is recorded with the override; if the claim could not be parsed, Guid.Empty
        // is what the service receives.
        var result = await _statusPage.SetManualOverrideAsync(id, dto, CurrentPlatformAdminId, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { message = "Validation error.", errors = result.Errors });

        await _cache.InvalidateAsync(cancellationToken);
        return Ok(result.Data);
    }

    [HttpDelete("components/{id:guid}/override")]
    public async Task<IActionResult> ClearManualOverride(
        [FromRoute] Guid id,
        CancellationToken cancellationToken)
    {
        // Clearing an override takes no admin id, unlike setting one.
        var result = await _statusPage.ClearManualOverrideAsync(id, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { message = "Validation error.", errors = result.Errors });

        await _cache.InvalidateAsync(cancellationToken);
        return Ok(result.Data);
    }

    [HttpGet("incidents")]
    public async Task<IActionResult> GetIncidents(
        [FromQuery] bool includeResolved = false,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        CancellationToken cancellationToken = default)
    {
        // Resolved incidents are left out unless includeResolved=true is sent; page and pageSize
        // default to 1 and 20 and are passed unchanged, and the cache is not consulted.
        var result = await _statusPage.GetIncidentsAsync(includeResolved, page, pageSize, cancellationToken);
        return Ok(result);
    }

    [HttpGet("incidents/{id:guid}")]
    public async Task<IActionResult> GetIncident(
        [FromRoute] Guid id,
        CancellationToken cancellationToken)
    {
        var result = await _statusPage.GetIncidentAsync(id, cancellationToken);
        // A null from the service gives a 404 with an empty body, unlike the write actions, which
        // return 400 with an errors object.
        return result is null ? NotFound() : Ok(result);
    }

    [HttpPost("incidents")]
    public async Task<IActionResult> OpenIncident(
        [FromBody] OpenIncidentDto dto,
        CancellationToken cancellationToken)
    {
        var result = await _statusPage.OpenIncidentAsync(dto, CurrentPlatformAdminId, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { message = "Validation error.", errors = result.Errors });

        await _cache.InvalidateAsync(cancellationToken);
        // Data is assumed non-null once Succeeded is true, and its Id builds the Location header
        // pointing at GetIncident.
        return CreatedAtAction(nameof(GetIncident), new { id = result.Data!.Id }, result.Data);
    }

    [HttpPost("incidents/{id:guid}/updates")]
    public async Task<IActionResult> PostIncidentUpdate(
        [FromRoute] Guid id,
        [FromBody] PostIncidentUpdateDto dto,
        CancellationToken cancellationToken)
    {
        var result = await _statusPage.PostIncidentUpdateAsync(id, dto, CurrentPlatformAdminId, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { message = "Validation error.", errors = result.Errors });

        // A posted update changes the incident shown publicly, so the cache is cleared here as for
        // the other writes.
        await _cache.InvalidateAsync(cancellationToken);
        return Ok(result.Data);
    }
}
