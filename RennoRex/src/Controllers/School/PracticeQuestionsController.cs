/*
 * Serves a school's published practice questions as a paged, filterable list. It also builds PDF
 * downloads of a worksheet and of its answer key from chosen question ids. Each action runs the
 * school access check first and returns any denial unchanged. The PDF actions pass the ids and the
 * acting user to the question service and send back the file it builds, or 400 with its errors.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.PracticeQuestions;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/practice-questions")]
public class PracticeQuestionsController : SchoolScopedControllerBase
{
    private readonly IPracticeQuestionService _questions;

    public PracticeQuestionsController(IPracticeQuestionService questions)
    {
        _questions = questions;
    }

    [HttpGet]
    [HasPermission("practicequestions.view")]
    public async Task<IActionResult> GetAll(
        Guid schoolId,
        [FromQuery] string? subject,
        [FromQuery] PracticeQuestionLevel? level,
        [FromQuery] string? topic,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        CancellationToken cancellationToken = default)
    {
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;

        var result = await _questions.GetAsync(new PracticeQuestionQuery
        {
            Subject = subject,
            Level = level,
            Topic = topic,
            Status = PracticeQuestionStatus.Published,
            Page = page,
            PageSize = pageSize
        }, cancellationToken);
        return Ok(result);
    }

    [HttpGet("worksheet-pdf")]
    [HasPermission("practicequestions.view")]
    public async Task<IActionResult> WorksheetPdf(
        Guid schoolId,
        [FromQuery] List<Guid> ids,
        CancellationToken cancellationToken)
    {
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;

        var result = await _questions.GetWorksheetPdfAsync(schoolId, ids, CurrentActor, cancellationToken);
        // On success Data is assumed non-null; its bytes are sent as application/pdf under the
        // file name the service chose.
        return result.Succeeded
            ? File(result.Data!.Content, "application/pdf", result.Data.FileName)
            : BadRequest(new { errors = result.Errors });
    }

    [HttpGet("answer-key-pdf")]
    [HasPermission("practicequestions.view")]
    public async Task<IActionResult> AnswerKeyPdf(
        Guid schoolId,
        [FromQuery] List<Guid> ids,
        CancellationToken cancellationToken)
    {
        var deny = CheckSchoolAccess(schoolId);
        if (deny != null) return deny;

        var result = await _questions.GetAnswerKeyPdfAsync(schoolId, ids, CurrentActor, cancellationToken);
        return result.Succeeded
            ? File(result.Data!.Content, "application/pdf", result.Data.FileName)
            : BadRequest(new { errors = result.Errors });
    }
}
