using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RennoRex.RateLimiting;
using RalleTo.Application.Assess;
using RalleTo.Application.Common;

namespace RennoRex.Controllers.Assess;

/// Building papers with AI, see <see cref="IAssessAiQuestionsService" />.
/// Reading Word and Excel documents, see <see cref="AssessDocxText" /> and <see cref="AssessExcelQuestions" />. The
/// endpoints here send the streamed AI exchange down as server-sent events.
public partial class AssessPapersController
{
    /// Pulls the question text out of a Word or Excel document the teacher dragged onto the paper. All reading
    /// is in AssessDocxText and AssessExcelQuestions, here only the limits that guard it.
    [HasPermission("assess.author")]
    [AssessQuestionImportRateLimit]
    [HttpPost("import/extract")]
    [RequestSizeLimit(5 * 1024 * 1024 + 1024)]
    public async Task<IActionResult> ExtractDocument(IFormFile file, CancellationToken cancellationToken)
    {
        if (file is null || file.Length == 0)
        {
            return BadRequest(new { errors = new[] { "Choose a Word or Excel file." } });
        }

        // The type is decided by the file name's extension alone, in any letter case. The stream
        // contents are not looked at here.
        var isExcel = file.FileName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase);
        // The request cap above is 1 KB larger than this 5 MB file check, which leaves room for
        // the multipart framing around a file of exactly 5 MB.
        if (file.Length > 5 * 1024 * 1024
            || (!isExcel && !file.FileName.EndsWith(".docx", StringComparison.OrdinalIgnoreCase)))
        {
            return BadRequest(new { errors = new[] { "Use a Word (.docx) or Excel (.xlsx) file under 5 MB." } });
        }

        await using var stream = file.OpenReadStream();
        // The upload is copied into memory so each extractor gets a stream it can seek. The copy
        // is held to at most 5 MB by the check above.
        using var copy = new MemoryStream();
        await stream.CopyToAsync(copy, cancellationToken);
        // After the copy the position is at the end, so it must be rewound or the extractors read
        // nothing.
        copy.Position = 0;

        // Only the Excel reader is given the 40000 argument. The Word reader takes the stream
        // alone.
        var result = isExcel
            ? AssessExcelQuestions.Extract(copy, 40000)
            : AssessDocxText.Extract(copy);
        if (!result.Succeeded)
        {
            return BadRequest(new { errors = result.Errors });
        }

        // The second item is passed on as "truncated" so the page can say the text was cut short.
        return Ok(new { text = result.Data.Item1, truncated = result.Data.Item2 });
    }

    /// The Excel template teachers fill in for importing their own question banks.
    [HasPermission("assess.author")]
    [HttpGet("import/template")]
    public IActionResult ExcelTemplate() =>
        File(
            AssessExcelQuestions.BuildTemplate(),
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            "questions-template.xlsx");

    /// Whether AI is switched on and configured for this workspace.
    [HasPermission("assess.author")]
    [HttpGet("import/ai")]
    public async Task<IActionResult> AiStatus(CancellationToken cancellationToken)
    {
        var status = await _ai.StatusAsync(CurrentOrganizationId, cancellationToken);
        return Ok(status);
    }

    /// Turns pasted document text into paper questions, streamed as it goes.
    [HasPermission("assess.author")]
    [AssessQuestionImportRateLimit]
    [HttpPost("import/ai/stream")]
    public Task AiImportStream(AssessAiRequest request, CancellationToken cancellationToken) =>
        Stream(emit => _ai.ImportAsync(CurrentOrganizationId, CurrentUserId, request, emit, cancellationToken), cancellationToken);

    /// Writes a paper from a brief, streamed the same way as the import.
    [HasPermission("assess.author")]
    [AssessQuestionImportRateLimit]
    [HttpPost("import/ai/generate")]
    public Task AiGenerateStream(AssessAiRequest request, CancellationToken cancellationToken) =>
        Stream(emit => _ai.GenerateAsync(CurrentOrganizationId, CurrentUserId, request, emit, cancellationToken), cancellationToken);

    /// <summary>
    /// Sends Server-Sent Events: each event is a name line and a JSON data line, separated by a blank line.
    /// </summary>
    private async Task Stream(Func<Func<AssessAiEvent, Task>, Task<Result>> run, CancellationToken cancellationToken)
    {
        // The status and headers must be set before the first write, because they cannot change
        // once the body has started.
        Response.StatusCode = StatusCodes.Status200OK;
        Response.ContentType = "text/event-stream";
        Response.Headers.CacheControl = "no-cache";
        // This stops proxies such as nginx from holding events back until the response ends.
        Response.Headers["X-Accel-Buffering"] = "no";
        var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        async Task Emit(string name, object data)
        {
            // Each event looks like "event: question\ndata: {...}\n\n". The blank line ends the
            // event, and the event name is the AssessAiEvent's Type.
            await Response.WriteAsync($"event: {name}\ndata: {JsonSerializer.Serialize(data, json)}\n\n", cancellationToken);
            // Flushing after every event makes each one reach the teacher as it is produced, not
            // in one lump at the end.
            await Response.Body.FlushAsync(cancellationToken);
        }

        Task EmitEvent(AssessAiEvent e) => Emit(e.Type, e);

        try
        {
            var result = await run(EmitEvent);
            // By now the 200 status has already gone out, so a failure can only be reported as a
            // final "error" event.
            if (!result.Succeeded)
            {
                // If the result carries no message, a generic one is sent so the client always
                // gets some text.
                await Emit("error", new { message = result.Errors.FirstOrDefault() ?? "The AI could not do that." });
            }
        }
        catch (OperationCanceledException)
        {
            // the teacher walked away. There is no one left to receive anything.
        }
    }
}
