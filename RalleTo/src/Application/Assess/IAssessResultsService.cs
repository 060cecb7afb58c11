namespace RalleTo.Application.Assess;

using RalleTo.Application;
using RalleTo.Application.AssessmentWeights;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Text.Json;

/// <summary>Results, certificates and attempt record PDFs: reads over the
/// persisted marks.</summary>
public interface IAssessResultsService
{
    /// <summary>The marking results for a sitting.</summary>
    Task<Result<AssessResultsDto>> ResultsAsync(Guid organizationId, Guid sittingId,
        CancellationToken cancellationToken = default);

    /// <summary>One attempt in marking detail.</summary>
    Task<Result<AssessAttemptReviewDto>> AttemptAsync(Guid organizationId, Guid sittingId,
        Guid attemptId, CancellationToken cancellationToken = default);

    /// <summary>The named attempt's record PDF.</summary>
    Task<Result<byte[]>> AttemptPdfAsync(Guid organizationId, Guid sittingId,
        Guid attemptId, CancellationToken cancellationToken = default);

    /// <summary>The certificate for one attempt (org-scoped via the sitting).</summary>
    Task<Result<byte[]>> CertificatePdfAsync(Guid organizationId, Guid sittingId,
        Guid attemptId, CancellationToken cancellationToken = default);

    /// <summary>One PDF with every attempt's result.</summary>
    Task<Result<byte[]>> ResultsPdfAsync(Guid organizationId, Guid sittingId,
        CancellationToken cancellationToken = default);

    /// <summary>Record a human mark on one answer.</summary>
    Task<Result<AssessAttemptReviewDto>> MarkAsync(Guid organizationId, Guid userId,
        Guid sittingId, Guid attemptId, Guid questionId,
        MarkAssessAnswerRequest request, CancellationToken cancellationToken = default);

    /// <summary>Release a taken attempt so its maker can sit it again.</summary>
    Task<Result> RetakeAsync(Guid organizationId, Guid sittingId, Guid attemptId,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Public app entry for a sitting: an optional cue, a deep link and a play URL, and whether it is
/// open.
/// </summary>
public sealed record AssessPublicAppDto(
    PaperCueContent? Cue,
    string? DeepLink,
    string? PlayUrl,
    bool Open);
