/*
 * Admin HTTP endpoints under platform/assess, open only to callers with the settings.manage
 * permission, for reading, creating and updating plans, seat packs and AI packs. Reads hand the
 * service output straight back. Writes get a result object with Succeeded, Errors and Data, and
 * any failure becomes a 400 response through ValidationFailure. After a successful plan or
 * seat-pack write, the public pricing cache is invalidated. AI-pack writes never touch that cache.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RennoRex.Caching;
using RalleTo.Application.Assess;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/assess")]
[HasPlatformPermission("settings.manage")]
public class PlatformAssessPlansController : ControllerBase
{
    /// <summary>
    /// Serves both plans and seat packs, so all four of their write endpoints share this one
    /// service.
    /// </summary>
    private readonly IAssessPlanService _plans;
    private readonly IAssessAiPackService _aiPacks;
    /// <summary>
    /// Cleared only after a plan or seat-pack write succeeds, so a rejected request leaves cached
    /// public pricing as it was.
    /// </summary>
    private readonly IPublicAssessPricingCache _cache;

    public PlatformAssessPlansController(
        IAssessPlanService plans,
        IAssessAiPackService aiPacks,
        IPublicAssessPricingCache cache)
    {
        _plans = plans;
        _aiPacks = aiPacks;
        _cache = cache;
    }

    [HttpGet("plans")]
    public async Task<IActionResult> ListPlans(CancellationToken cancellationToken)
    {
        var plans = await _plans.ListPlansAsync(cancellationToken);
        return Ok(plans);
    }

    [HttpGet("plans/{id:guid}")]
    public async Task<IActionResult> GetPlan([FromRoute] Guid id, CancellationToken cancellationToken)
    {
        var plan = await _plans.GetPlanAsync(id, cancellationToken);
        // A null result means no plan has this id and becomes a 404 with no body.
        return plan is null ? NotFound() : Ok(plan);
    }

    [HttpPost("plans")]
    public async Task<IActionResult> CreatePlan([FromBody] UpsertAssessPlanDto dto, CancellationToken cancellationToken)
    {
        var result = await _plans.CreatePlanAsync(dto, cancellationToken);
        if (!result.Succeeded)
        {
            return ValidationFailure(result.Errors);
        }

        // Invalidation comes after the success check and before the response, so a client that
        // sees 201 can expect later pricing reads to be rebuilt rather than served from the old
        // cache.
        await _cache.InvalidateAsync(cancellationToken);
        // The Location header points at GetPlan with the new id. Data is dereferenced with the
        // null-forgiving operator on the assumption that a successful result always carries it.
        return CreatedAtAction(nameof(GetPlan), new { id = result.Data!.Id }, result.Data);
    }

    [HttpPut("plans/{id:guid}")]
    public async Task<IActionResult> UpdatePlan([FromRoute] Guid id, [FromBody] UpsertAssessPlanDto dto, CancellationToken cancellationToken)
    {
        var result = await _plans.UpdatePlanAsync(id, dto, cancellationToken);
        if (!result.Succeeded)
        {
            return ValidationFailure(result.Errors);
        }

        await _cache.InvalidateAsync(cancellationToken);
        return Ok(result.Data);
    }

    [HttpGet("seat-packs")]
    public async Task<IActionResult> ListSeatPacks(CancellationToken cancellationToken)
    {
        var packs = await _plans.ListSeatPacksAsync(cancellationToken);
        return Ok(packs);
    }

    [HttpPost("seat-packs")]
    public async Task<IActionResult> CreateSeatPack([FromBody] UpsertAssessSeatPackDto dto, CancellationToken cancellationToken)
    {
        var result = await _plans.CreateSeatPackAsync(dto, cancellationToken);
        if (!result.Succeeded)
        {
            return ValidationFailure(result.Errors);
        }

        await _cache.InvalidateAsync(cancellationToken);
        // No route values are passed, so Location points at the seat-pack list, because this
        // controller has no single seat-pack read.
        return CreatedAtAction(nameof(ListSeatPacks), result.Data);
    }

    [HttpPut("seat-packs/{id:guid}")]
    public async Task<IActionResult> UpdateSeatPack([FromRoute] Guid id, [FromBody] UpsertAssessSeatPackDto dto, CancellationToken cancellationToken)
    {
        var result = await _plans.UpdateSeatPackAsync(id, dto, cancellationToken);
        if (!result.Succeeded)
        {
            return ValidationFailure(result.Errors);
        }

        await _cache.InvalidateAsync(cancellationToken);
        return Ok(result.Data);
    }

    [HttpGet("ai-packs")]
    public async Task<IActionResult> ListAiPacks(CancellationToken cancellationToken)
    {
        var packs = await _aiPacks.ListAsync(cancellationToken);
        return Ok(packs);
    }

    [HttpPost("ai-packs")]
    public async Task<IActionResult> CreateAiPack([FromBody] UpsertAssessAiPackDto dto, CancellationToken cancellationToken)
    {
        // Unlike plans and seat packs, a successful AI-pack create or update does not invalidate
        // the pricing cache.
        var result = await _aiPacks.CreateAsync(dto, cancellationToken);
        if (!result.Succeeded)
        {
            return ValidationFailure(result.Errors);
        }

        return CreatedAtAction(nameof(ListAiPacks), result.Data);
    }

    [HttpPut("ai-packs/{id:guid}")]
    public async Task<IActionResult> UpdateAiPack([FromRoute] Guid id, [FromBody] UpsertAssessAiPackDto dto, CancellationToken cancellationToken)
    {
        var result = await _aiPacks.UpdateAsync(id, dto, cancellationToken);
        if (!result.Succeeded)
        {
            return ValidationFailure(result.Errors);
        }

        return Ok(result.Data);
    }

    /// <summary>
    /// The body carries the full errors array plus a message. With errors of two entries, message
    /// is the first one. With an empty array, message falls back to "Validation error.".
    /// </summary>
    private IActionResult ValidationFailure(string[] errors) => BadRequest(new
    {
        message = errors.FirstOrDefault() ?? "Validation error.",
        errors
    });
}
