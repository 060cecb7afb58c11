/*
 * Manages plans for holders of settings.manage: paged search, lookup by id, create, update and
 * delete through the plan service. After each write, the public plans cache is invalidated, and
 * this must follow the service call. Create and update return early on failure, so a rejected
 * write leaves the cache untouched. Reads never touch the cache.
 */
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Plans;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/plans")]
[RennoRex.Authorization.HasPlatformPermission("settings.manage")]
public class PlatformPlansController : ControllerBase
{
    private readonly IPlanService _plans;
    private readonly RennoRex.Caching.IPublicPlansCache _cache;

    public PlatformPlansController(IPlanService plans, RennoRex.Caching.IPublicPlansCache cache)
    {
        _plans = plans;
        _cache = cache;
    }

    [HttpGet]
    public async Task<IActionResult> List(
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        [FromQuery] string? search = null,
        CancellationToken cancellationToken = default)
    {
        var result = await _plans.GetPagedAsync(page, pageSize, search, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    public async Task<IActionResult> Get([FromRoute] Guid id, CancellationToken cancellationToken)
    {
        var plan = await _plans.GetByIdAsync(id, cancellationToken);
        return plan is null ? NotFound() : Ok(plan);
    }

    [HttpPost]
    public async Task<IActionResult> Create(
        [FromBody] UpsertPlanDto dto,
        CancellationToken cancellationToken)
    {
        // The identity name is recorded as the author, with "system" used when no name is present.
        var createdBy = User?.Identity?.Name ?? "system";
        var result = await _plans.CreateAsync(dto, createdBy, cancellationToken);
        if (!result.Succeeded) return BadRequest(new { message = "Validation error.", errors = result.Errors });

        // Drop the cached public plans so the pricing page reflects the new plan right away.
        await _cache.InvalidateAsync(cancellationToken);

        // Data is taken as present once Succeeded is true. The location points at List with the
        // new id as a route value, and because List has no id parameter, the id is appended as a
        // query value.
        return CreatedAtAction(nameof(List), new { id = result.Data!.Id }, result.Data);
    }

    [HttpPut("{id:guid}")]
    public async Task<IActionResult> Update(
        [FromRoute] Guid id,
        [FromBody] UpsertPlanDto dto,
        CancellationToken cancellationToken)
    {
        var updatedBy = User?.Identity?.Name ?? "system";
        var result = await _plans.UpdateAsync(id, dto, updatedBy, cancellationToken);
        if (!result.Succeeded) return BadRequest(new { message = "Validation error.", errors = result.Errors });

        await _cache.InvalidateAsync(cancellationToken);

        return Ok(result.Data);
    }

    [HttpDelete("{id:guid}")]
    public async Task<IActionResult> Delete([FromRoute] Guid id, CancellationToken cancellationToken)
    {
        // The service outcome is not inspected, so this always returns 204 and the cache is
        // invalidated regardless.
        await _plans.DeleteAsync(id, cancellationToken);
        await _cache.InvalidateAsync(cancellationToken);
        return NoContent();
    }
}
