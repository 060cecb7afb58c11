/*
 * Manages practice questions for platform admins: paged listing, generation, editing, publishing
 * one or many, retiring and deleting. The class-level "practice-questions.manage" permission
 * guards every action. Each action hands its inputs to one of two services, the question service
 * or the generation service, and maps a failed result to 400 with the service's errors. Generate,
 * publish, bulk publish and retire pass an actor taken from the identity name, or "system" when
 * there is none. Update and delete pass no actor.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.PracticeQuestions;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/practice-questions")]
[HasPlatformPermission("practice-questions.manage")]
public class PracticeQuestionsController : ControllerBase
{
    /// <summary>
    /// The two service interfaces are written fully qualified, although the same namespace is also
    /// imported.
    /// </summary>
    private readonly RalleTo.Application.PracticeQuestions.IPracticeQuestionService _questions;
    private readonly RalleTo.Application.PracticeQuestions.IPracticeQuestionGenerationService _generation;

    public PracticeQuestionsController(
        RalleTo.Application.PracticeQuestions.IPracticeQuestionService questions,
        RalleTo.Application.PracticeQuestions.IPracticeQuestionGenerationService generation)
    {
        _questions = questions;
        _generation = generation;
    }

    [HttpGet]
    public async Task<IActionResult> GetAll(
        [FromQuery] string? subject,
        [FromQuery] PracticeQuestionLevel? level,
        [FromQuery] string? topic,
        [FromQuery] PracticeQuestionStatus? status,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        CancellationToken cancellationToken = default)
    {
        // The query filters are nullable and passed as received; paging defaults to page 1 with 20
        // rows.
        var result = await _questions.GetAsync(new PracticeQuestionQuery
        {
            Subject = subject,
            Level = level,
            Topic = topic,
            Status = status,
            Page = page,
            PageSize = pageSize
        }, cancellationToken);

        return Ok(result);
    }

    [HttpPost("generate")]
    public async Task<IActionResult> Generate(
        [FromBody] GeneratePracticeQuestionsRequest request,
        CancellationToken cancellationToken)
    {
        // The generation request is handed to the service unchanged, together with the actor.
        var actor = User?.Identity?.Name ?? "system";
        var result = await _generation.GenerateAsync(request, actor, cancellationToken);

        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return Ok(result.Data);
    }

    [HttpPut("{id:guid}")]
    public async Task<IActionResult> Update(
        Guid id,
        [FromBody] UpdatePracticeQuestionRequest request,
        CancellationToken cancellationToken)
    {
        // Unlike publish and retire, update records no actor.
        var result = await _questions.UpdateAsync(id, request, cancellationToken);

        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return Ok(result.Data);
    }

    [HttpPost("{id:guid}/publish")]
    public async Task<IActionResult> Publish(Guid id, CancellationToken cancellationToken)
    {
        var actor = User?.Identity?.Name ?? "system";
        var result = await _questions.PublishAsync(id, actor, cancellationToken);

        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return Ok(result.Data);
    }

    [HttpPost("bulk-publish")]
    public async Task<IActionResult> BulkPublish(
        [FromBody] BulkPublishPracticeQuestionsRequest request,
        CancellationToken cancellationToken)
    {
        var actor = User?.Identity?.Name ?? "system";
        // Only the id list from the body is passed on; a failure is reported as one 400 for the
        // whole batch.
        var result = await _questions.BulkPublishAsync(request.Ids, actor, cancellationToken);

        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return Ok(result.Data);
    }

    [HttpPost("{id:guid}/retire")]
    public async Task<IActionResult> Retire(Guid id, CancellationToken cancellationToken)
    {
        var actor = User?.Identity?.Name ?? "system";
        // Retire mirrors publish: actor plus id, returning the service data on success.
        var result = await _questions.RetireAsync(id, actor, cancellationToken);

        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return Ok(result.Data);
    }

    [HttpDelete("{id:guid}")]
    public async Task<IActionResult> Delete(Guid id, CancellationToken cancellationToken)
    {
        // A successful delete returns 204 with no body and records no actor.
        var result = await _questions.DeleteAsync(id, cancellationToken);

        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return NoContent();
    }
}
