using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RennoRex.Filters;
using RennoRex.RateLimiting;
using RalleTo.Application.Assess;
using RalleTo.Application.Common;

namespace RennoRex.Controllers.Assess;

/// Paper building.
/// Everything here is scoped to the organisation the signed-in person is working in. Reading needs the view right,
/// writing needs author.
[Route("assess/papers")]
[HasPermission("assess.view")]
public partial class AssessPapersController : AssessScopedControllerBase
{
    /// <summary>
    /// Every call below passes CurrentOrganizationId, so the services only see the signed-in
    /// organisation, never one taken from the request.
    /// </summary>
    private readonly IAssessPaperService _papers;
    private readonly IAssessAiQuestionsService _ai;

    public AssessPapersController(IAssessPaperService papers, IAssessAiQuestionsService ai)
    {
        _papers = papers;
        _ai = ai;
    }

    [HttpGet]
    public async Task<IActionResult> List(CancellationToken cancellationToken)
    {
        // The list is only the current organisation's papers.
        var papers = await _papers.ListAsync(CurrentOrganizationId, cancellationToken);
        return Ok(papers);
    }

    [HttpGet("{id:guid}")]
    public async Task<IActionResult> Get(Guid id, CancellationToken cancellationToken)
    {
        var paper = await _papers.GetAsync(CurrentOrganizationId, id, cancellationToken);
        // A null result gives 404. Here that covers both a paper that does not exist and one
        // outside this organisation.
        return paper is not null ? Ok(paper) : NotFound();
    }

    /// The saved versions of a form.
    [HttpGet("{id:guid}/versions")]
    public async Task<IActionResult> Versions(Guid id, CancellationToken cancellationToken)
    {
        // The result is returned as is, with no not-found check. Any 404 behaviour is up to the
        // service.
        var versions = await _papers.VersionsAsync(CurrentOrganizationId, id, cancellationToken);
        return Ok(versions);
    }

    /// One saved version, so a form or answer key downloaded from it is the paper as it was then.
    /// Anyone in the organisation who can see the paper can see its history.
    [HttpGet("{id:guid}/versions/{versionId:guid}")]
    public async Task<IActionResult> Version(Guid id, Guid versionId, CancellationToken cancellationToken)
    {
        var paper = await _papers.VersionAsync(CurrentOrganizationId, id, versionId, cancellationToken);
        // A null result means the paper or the version was not found under this organisation.
        return paper is null ? NotFound() : Ok(paper);
    }

    /// Stores a picture a teacher added to a question, returning its address. Anyone who can write a
    /// paper can add a picture.
    [HttpPost("question-image")]
    [HasPermission("assess.author")]
    [RequestSizeLimit(3 * 1024 * 1024)]
    public async Task<IActionResult> UploadImage(IFormFile file, CancellationToken cancellationToken)
    {
        // An empty or missing file is refused before the service is called.
        if (file is null || file.Length == 0)
        {
            return BadRequest(new { errors = new[] { "Choose a picture." } });
        }

        await using var stream = file.OpenReadStream();
        // The file name, content type and length are passed on exactly as the client sent them.
        // Any check on what the picture really is happens in the service.
        var result = await _papers.UploadQuestionImageAsync(
            CurrentOrganizationId, stream, file.FileName, file.ContentType, file.Length, cancellationToken);
        return result.Succeeded
            ? Ok(new { url = result.Data })
            : BadRequest(new { errors = result.Errors });
    }

    /// One paper as a Word document, built on demand. With <c>?answers=true</c> it includes the answers.
    [HttpGet("{id:guid}/docx")]
    public async Task<IActionResult> Docx(Guid id, [FromQuery] bool answers, CancellationToken cancellationToken)
    {
        var result = await _papers.DocxAsync(CurrentOrganizationId, id, answers, cancellationToken);
        // Any failure to build the document is reported as 404, not 400.
        return result.Succeeded
            ? File(
                result.Data,
                "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                answers ? "form-with-answers.docx" : "form.docx")
            : NotFound(new { errors = result.Errors });
    }

    /// One paper as a PDF, built on demand. With <c>?answers=true</c> it is the answer key.
    [HttpGet("{id:guid}/pdf")]
    public async Task<IActionResult> Pdf(Guid id, [FromQuery] bool answers, CancellationToken cancellationToken)
    {
        var result = await _papers.PdfAsync(CurrentOrganizationId, id, answers, cancellationToken);
        // This mirrors Docx: the file name shows whether the answers are included, and any failure
        // is reported as 404.
        return result.Succeeded
            ? File(result.Data, "application/pdf", answers ? "answer-key.pdf" : "form.pdf")
            : NotFound(new { errors = result.Errors });
    }

    /// A new paper in the current organisation, author permission required. The organisation is not taken from the request.
    [HttpPost]
    [HasPermission("assess.author")]
    [AssessAudit("form.created", "Created a form.")]
    public async Task<IActionResult> Create(SaveAssessPaperRequest request, CancellationToken cancellationToken)
    {
        var result = await _papers.CreateAsync(CurrentOrganizationId, CurrentUserId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : Failure(result.Errors);
    }

    /// Saves changes to a paper, author permission required.
    [HttpPut("{id:guid}")]
    [HasPermission("assess.author")]
    [AssessAudit("form.saved", "Saved changes to a form.", targetType: "paper", targetRoute: "id")]
    public async Task<IActionResult> Update(Guid id, SaveAssessPaperRequest request, CancellationToken cancellationToken)
    {
        var result = await _papers.UpdateAsync(CurrentOrganizationId, id, request, CurrentUserId, cancellationToken);
        // This matches the service's exact sentence. If that wording ever changes, conflicts will
        // quietly turn into a plain 400.
        if (!result.Succeeded
            && result.Errors.Contains("Someone else has changed this form since you opened it. Reload to see their changes."))
        {
            // 409, so the page can show a dedicated message.
            return Conflict(new { errors = result.Errors });
        }

        // All other failures go through Failure and come back as 400.
        return result.Succeeded ? Ok(result.Data) : Failure(result.Errors);
    }

    /// Puts a paper away, so it leaves the active list and can no longer be started. Author permission required. Nothing is deleted.
    [HttpPost("{id:guid}/archive")]
    [HasPermission("assess.author")]
    [AssessAudit("form.archived", "Put a form away.", targetType: "paper", targetRoute: "id")]
    public async Task<IActionResult> Archive(Guid id, CancellationToken cancellationToken)
    {
        var result = await _papers.SetArchivedAsync(CurrentOrganizationId, id, true, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : Failure(result.Errors);
    }

    /// Brings an archived paper back, so it can be started again. Author permission required.
    [HttpPost("{id:guid}/unarchive")]
    [HasPermission("assess.author")]
    [AssessAudit("form.unarchived", "Brought a form back.", targetType: "paper", targetRoute: "id")]
    public async Task<IActionResult> Unarchive(Guid id, CancellationToken cancellationToken)
    {
        var result = await _papers.SetArchivedAsync(CurrentOrganizationId, id, false, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : Failure(result.Errors);
    }

    /// Several forms at once, author permission required. One that will not act is reported on rather than failing the rest.
    [HttpPost("bulk")]
    [HasPermission("assess.author")]
    [AssessAudit("form.bulk-action", "Ran an action on several forms.")]
    public async Task<IActionResult> Bulk(BulkPaperRequest request, CancellationToken cancellationToken)
    {
        // The answer is always 200. Per-form failures are carried inside the result, not in the
        // status code.
        var result = await _papers.BulkAsync(CurrentOrganizationId, CurrentUserId, request, cancellationToken);
        return Ok(result);
    }

    /// Makes a paper available to start, author permission required.
    [HttpPost("{id:guid}/publish")]
    [HasPermission("assess.author")]
    [AssessAudit("form.published", "Published a form.", targetType: "paper", targetRoute: "id")]
    public async Task<IActionResult> Publish(Guid id, CancellationToken cancellationToken)
    {
        var result = await _papers.PublishAsync(CurrentOrganizationId, id, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : Failure(result.Errors);
    }

    /// Takes a paper back to a draft, author permission required.
    [HttpPost("{id:guid}/unpublish")]
    [HasPermission("assess.author")]
    [AssessAudit("form.unpublished", "Took a form back to a draft.", targetType: "paper", targetRoute: "id")]
    public async Task<IActionResult> Unpublish(Guid id, CancellationToken cancellationToken)
    {
        var result = await _papers.UnpublishAsync(CurrentOrganizationId, id, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : Failure(result.Errors);
    }

    /// An unpublished copy, author permission required.
    [HttpPost("{id:guid}/duplicate")]
    [HasPermission("assess.author")]
    [AssessAudit("form.duplicated", "Copied a form.", targetType: "paper", targetRoute: "id")]
    public async Task<IActionResult> Duplicate(Guid id, CancellationToken cancellationToken)
    {
        var result = await _papers.DuplicateAsync(CurrentOrganizationId, CurrentUserId, id, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : Failure(result.Errors);
    }

    [HttpDelete("{id:guid}")]
    [HasPermission("assess.author")]
    [AssessAudit("form.deleted", "Deleted a form.", targetType: "paper", targetRoute: "id")]
    public async Task<IActionResult> Delete(Guid id, CancellationToken cancellationToken)
    {
        var result = await _papers.DeleteAsync(CurrentOrganizationId, id, cancellationToken);
        // A successful delete returns 204 with no body.
        return result.Succeeded ? NoContent() : Failure(result.Errors);
    }

    /// <summary>
    /// This is the single place that turns service errors into a 400 with an "errors" array.
    /// </summary>
    private IActionResult Failure(string[] errors) => BadRequest(new { errors });
}
