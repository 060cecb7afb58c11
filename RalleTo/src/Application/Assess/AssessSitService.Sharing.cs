using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Entities;
using EvvoRix.Reports;

namespace RalleTo.Application.Assess;

public partial class AssessSitService : IAssessSitService
{
    /// <summary>
    /// Builds a PDF of the candidate's submitted result, where the sitting allows printing it.
    /// </summary>
    public async Task<SitOutcome<byte[]>> ResultPdfAsync(string token, CancellationToken cancellationToken = default)
    {
        // 1. Find the candidate's attempt
        var attempt = await FindAttemptAsync(token, cancellationToken);
        // A missing or unmatched token returns 401 rather than 404, and the message asks the
        // candidate to re-enter their code.
        if (attempt == null)
            return SitOutcome<byte[]>.Fail(StatusCodes.Status401Unauthorized, "Enter your code again to continue.");

        // Verify state finalized and result output capabilities are granted by the sitting owner
        await FinishIfDueAsync(attempt, cancellationToken);
        // FinishIfDueAsync runs first, so the state built here reflects anything it completes.
        var sittingState = await BuildStateAsync(attempt, cancellationToken, false);

        // Every condition must hold. The attempt must be submitted, not a survey, and have a
        // result. Printing must be allowed and the result not hidden. Marking must be done and a
        // score set. Any failure gives the same 403.
        if (sittingState.State != "Submitted" || sittingState.FormKind == "Survey" ||
            sittingState.Result == null ||
            !sittingState.Result.CanPrint || sittingState.Result.Visibility == "Nothing" || sittingState.Result.MarkingInProgress || sittingState.Result.Score == null)
            return SitOutcome<byte[]>.Fail(StatusCodes.Status403Forbidden, "Printing your result is not available for this sitting.");

        // 2. Look up the organisation's name
        var orgName = await _db.AssessOrganizations
            .AsNoTracking()
            .Where(o => o.Id == attempt.Sitting!.OrganizationId)
            .Select(o => o.Name)
            .FirstOrDefaultAsync(cancellationToken) ?? string.Empty;

        // 3. Prepare the report model
        var reportModel = new AssessCandidateResultModel
        {
            OrganisationName = orgName,
            SittingTitle = sittingState.Title,
            CandidateName = attempt.Name,
            SubmittedAt = attempt.SubmittedAt?.ToString("dd MMM yyyy HH:mm"),
            Score = $"{FormatMarks(sittingState.Result.Score)} of {FormatMarks(sittingState.Result.MaxScore)}",
            Percent = sittingState.Result.Percent != null ? $"{sittingState.Result.Percent.Value:0.#}%" : null,
            Review = sittingState.Result.Review.Select((r, i) => new AssessCandidateResultReviewItem
            {
                Number = i + 1,
                Text = r.Text,
                YourAnswer = r.YourAnswer,
                CorrectAnswer = r.CorrectAnswer,
                Explanation = r.Explanation,
                Marks = $"{FormatMarks(r.Awarded ?? 0m)} of {FormatMarks(r.Marks)}"
            }).ToList()
        };

        // 4. Build the PDF
        var pdfBytes = AssessCandidateResultPdfBuilder.Build(reportModel);
        // The PDF is returned as raw bytes. Choosing the content type and file name is left to the
        // caller.
        return SitOutcome<byte[]>.Success(pdfBytes);
    }

    /// <summary>
    /// Resolves an attempt id to a small, self-contained result summary page. Obeys
    /// the sitting's own result-visibility setting.
    /// </summary>
    public async Task<AssessResultShareDto?> ShareCardAsync(Guid attemptId, CancellationToken cancellationToken = default)
    {
        // Voided attempts are filtered out in the query, so they look the same as unknown ids.
        var attempt = await _db.AssessAttempts
            .AsNoTracking()
            .Include(a => a.Sitting)
            .ThenInclude(s => s!.Organization)
            .FirstOrDefaultAsync(a => a.Id == attemptId && !a.IsVoided, cancellationToken);

        // The MaxScore check stops the percentage below from dividing by zero. Every refusal
        // returns the same Found = false, so a caller cannot tell which check failed.
        if (attempt is null || attempt.MaxScore <= 0 ||
            !ResultIsPublic(attempt.Sitting, attempt))
            return new AssessResultShareDto { Found = false };

        var sitting = attempt.Sitting!;

        // Rounds to one place with Math.Round's default to-even rule. For example, 2 of 3 gives
        // 66.666… and becomes 66.7.
        var percent = Math.Round(attempt.Score / attempt.MaxScore * 100m, 1);

        // Only the first name goes out on this summary, not the full name the certificate shows.
        return new AssessResultShareDto
        {
            Found = true,
            OrganisationName = sitting.Organization.Name,
            BrandColor = await BrandColorAsync(sitting.Organization, cancellationToken),
            CandidateName = FirstName(attempt.Name),
            SittingTitle = sitting.Title,
            Score = attempt.Score,
            MaxScore = attempt.MaxScore,
            Percent = percent,
            // PassMarkPercent == null means this sitting sets no pass line at all,
            // so there's no pass/fail to report either way.
            Passed = sitting.PassMarkPercent is { } pass ? percent >= pass : null,
            Certificate = QualifiesForCertificate(sitting, attempt),
        };
    }

    /// <summary>
    /// Resolves a certificate's verify link to a small, self-contained claim —
    /// it qualifies, this organisation issued it, this is who for.
    /// </summary>
    public async Task<AssessCertificateVerifyDto?> VerifyCertificateAsync(Guid attemptId, CancellationToken cancellationToken = default)
    {
        // This uses the same lookup as ShareCardAsync, so voided attempts are never verified.
        var attempt = await _db.AssessAttempts
            .AsNoTracking()
            .Include(a => a.Sitting)
            .ThenInclude(s => s!.Organization)
            .FirstOrDefaultAsync(a => a.Id == attemptId && !a.IsVoided, cancellationToken);

        // Both checks must pass, so a certificate whose result is not public does not verify.
        if (attempt is null || !QualifiesForCertificate(attempt.Sitting, attempt) ||
            !ResultIsPublic(attempt.Sitting, attempt))
            return new AssessCertificateVerifyDto { Found = false };

        var sitting = attempt.Sitting!;

        // A blank name shows as "The candidate". IssuedOn falls back to the current UTC date when
        // SubmittedAt is unset. Reference is "AS-" plus the first 8 hex digits of the id in upper
        // case, for example "AS-3F2A9C1B". It is not unique across attempts.
        return new AssessCertificateVerifyDto
        {
            Found = true,
            OrganisationName = sitting.Organization.Name,
            BrandColor = await BrandColorAsync(sitting.Organization, cancellationToken),
            CandidateName = string.IsNullOrWhiteSpace(attempt.Name) ? "The candidate" : attempt.Name.Trim(),
            SittingTitle = sitting.Title,
            Percent = $"{Math.Round(attempt.Score / attempt.MaxScore * 100m, 1):0.#}%",
            IssuedOn = (attempt.SubmittedAt ?? DateTimeOffset.UtcNow).ToString("dd MMM yyyy"),
            Reference = $"AS-{attempt.Id.ToString("N")[..8].ToUpperInvariant()}",
        };
    }
}
