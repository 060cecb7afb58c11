using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

/// <summary>What an organisation does with its own question papers.</summary>
public interface IAssessPaperService
{
    /// <summary>
    /// Scoped to the organisation's own papers.
    /// </summary>
    Task<AssessPaperListDto> ListAsync(
        Guid organizationId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// One paper of the organisation.
    /// </summary>
    Task<AssessPaperDto> GetAsync(
        Guid organizationId,
        Guid paperId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The paper as a Word file, with or without the answers.
    /// </summary>
    Task<Result<byte[]>> DocxAsync(
        Guid organizationId,
        Guid paperId,
        bool withAnswers,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes a picture into the organisation's files — the upload an image question refers to.
    /// </summary>
    /// <returns>The address the image is served at.</returns>
    Task<Result<string>> UploadQuestionImageAsync(
        Guid organizationId,
        Stream content,
        string fileName,
        string? contentType,
        long length,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The paper as a PDF — the answer key or the clean question paper.
    /// </summary>
    Task<Result<byte[]>> PdfAsync(
        Guid organizationId,
        Guid paperId,
        bool answerKey,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The user id records who created the paper.
    /// </summary>
    Task<Result<AssessPaperDto>> CreateAsync(
        Guid organizationId,
        Guid userId,
        SaveAssessPaperRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces a paper's content.
    /// </summary>
    Task<Result<AssessPaperDto>> UpdateAsync(
        Guid organizationId,
        Guid paperId,
        SaveAssessPaperRequest request,
        Guid? userId = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Earlier saved states of the paper.
    /// </summary>
    Task<IReadOnlyList<AssessPaperVersionDto>> VersionsAsync(
        Guid organizationId,
        Guid paperId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// One earlier state, read without changing the current paper.
    /// </summary>
    Task<AssessPaperDto> VersionAsync(
        Guid organizationId,
        Guid paperId,
        Guid versionId,
        CancellationToken cancellationToken = default);

    /// <param name="archived"><c>true</c> files the paper away; <c>false</c> brings it back to the working set.</param>
    Task<Result<AssessPaperDto>> SetArchivedAsync(
        Guid organizationId,
        Guid paperId,
        bool archived,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Applies one action to many papers; the result reports each paper's outcome.
    /// </summary>
    Task<BulkPaperResultDto> BulkAsync(
        Guid organizationId,
        Guid userId,
        BulkPaperRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Copies a paper; the user id records who made the copy.
    /// </summary>
    Task<Result<AssessPaperDto>> DuplicateAsync(
        Guid organizationId,
        Guid userId,
        Guid paperId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Makes the paper available to sittings.
    /// </summary>
    Task<Result<AssessPaperDto>> PublishAsync(
        Guid organizationId,
        Guid paperId,
        CancellationToken cancellationToken = default);

    /// <summary>Withdraws the paper.</summary>
    Task<Result<AssessPaperDto>> UnpublishAsync(
        Guid organizationId,
        Guid paperId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes the paper outright, unlike archiving.
    /// </summary>
    Task<Result> DeleteAsync(
        Guid organizationId,
        Guid paperId,
        CancellationToken cancellationToken = default);
}
