using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RennoRex.Filters;
using RalleTo.Application.Assess;

namespace RennoRex.Controllers.Assess;

/// <summary>A run's results and its marking — the final score, the answer-by-answer sheet, a marker's
/// awards for the written answers, and sending a candidate round again.
/// Nested under the sitting it belongs to.</summary>
[Route("assess/sittings/{sittingId:guid}/results")]
[HasPermission("assess.view")]
public class AssessResultsController(IAssessResultsService results) : AssessScopedControllerBase
{
    /// <summary>How everyone did on a sitting — per-candidate scores and marking progress.</summary>
    [HttpGet]
    public async Task<IActionResult> Overview(Guid sittingId, CancellationToken cancellationToken)
    {
        // Every lookup passes the organisation id from the token, so a sitting id from another
        // organisation fails here and surfaces as 404.
        var result = await results.ResultsAsync(CurrentOrganizationId, sittingId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    /// <summary>The whole sitting's results as a PDF.</summary>
    [HttpGet("pdf")]
    public async Task<IActionResult> Pdf(Guid sittingId, CancellationToken cancellationToken)
    {
        // Data is only read when the call succeeded; the null-forgiving operator relies on the
        // service always setting bytes on success.
        var result = await results.ResultsPdfAsync(CurrentOrganizationId, sittingId, cancellationToken);
        return result.Succeeded
            ? File(result.Data!, "application/pdf", "results.pdf")
            : NotFound(new { errors = result.Errors });
    }

    /// <summary>One candidate's graded answer sheet as a <c>response.pdf</c>.</summary>
    [HttpGet("attempts/{attemptId:guid}/pdf")]
    public async Task<IActionResult> AttemptPdf(Guid sittingId, Guid attemptId, CancellationToken cancellationToken)
    {
        // The attempt is looked up under both the sitting and the organisation, so an attempt id
        // paired with the wrong sitting comes back as 404.
        var result = await results.AttemptPdfAsync(CurrentOrganizationId, sittingId, attemptId, cancellationToken);
        return result.Succeeded
            ? File(result.Data!, "application/pdf", "response.pdf")
            : NotFound(new { errors = result.Errors });
    }

    /// <summary>A certificate PDF for an attempt.</summary>
    [HttpGet("attempts/{attemptId:guid}/certificate")]
    public async Task<IActionResult> Certificate(
        Guid sittingId, Guid attemptId, CancellationToken cancellationToken)
    {
        // The certificate is served under a fixed file name, so every download arrives as
        // certificate.pdf whatever the candidate.
        var result = await results.CertificatePdfAsync(CurrentOrganizationId, sittingId, attemptId, cancellationToken);
        return result.Succeeded
            ? File(result.Data!, "application/pdf", "certificate.pdf")
            : NotFound(new { errors = result.Errors });
    }

    /// <summary>One attempt's full answer sheet.</summary>
    [HttpGet("attempts/{attemptId:guid}")]
    public async Task<IActionResult> Attempt(
        Guid sittingId, Guid attemptId, CancellationToken cancellationToken)
    {
        var result = await results.AttemptAsync(CurrentOrganizationId, sittingId, attemptId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    /// <summary>Award or refine the verdict on an answer, then return the updated attempt.</summary>
    [HttpPut("attempts/{attemptId:guid}/answers/{questionId:guid}")]
    [HasPermission("assess.grade")]
    [AssessAudit("marking.saved", "Marked an answer.", "attempt", "attemptId")]
    public async Task<IActionResult> Mark(
        Guid sittingId, Guid attemptId, Guid questionId,
        MarkAssessAnswerRequest request, CancellationToken cancellationToken)
    {
        // Marking records the acting user as the marker; failures such as an unknown question or a
        // bad award return 400, not 404, unlike the read endpoints.
        var result = await results.MarkAsync(
            CurrentOrganizationId, CurrentUserId, sittingId, attemptId,
            questionId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>Send a candidate round again.</summary>
    [HttpPost("attempts/{attemptId:guid}/retake")]
    [HasPermission("assess.grade")]
    [AssessAudit("attempt.retake", "Let a candidate sit again.", "attempt", "attemptId")]
    public async Task<IActionResult> Retake(
        Guid sittingId, Guid attemptId, CancellationToken cancellationToken)
    {
        // A retake returns 204 with no body, so the client must reload the results to see the
        // reset attempt.
        var result = await results.RetakeAsync(CurrentOrganizationId, sittingId, attemptId, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }
}
