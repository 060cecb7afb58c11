/*
 * Declares the organisation-side calls on one sitting's candidate list, each scoped by both
 * organisation id and sitting id. Every call, reads and writes alike, returns the whole candidate
 * list in a Result, so a caller can redraw from any reply without a separate list call.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

/// <summary>The candidates authorised to sit a sitting.</summary>
public interface IAssessCandidateService
{
    Task<Result<AssessCandidateListDto>> ListAsync(
        Guid organizationId,
        Guid sittingId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds the candidates named in the request, whereas GenerateAsync takes only a count.
    /// </summary>
    Task<Result<AssessCandidateListDto>> AddAsync(
        Guid organizationId,
        Guid sittingId,
        AddAssessCandidatesRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>Issues <paramref name="count"/> fresh codes.</summary>
    Task<Result<AssessCandidateListDto>> GenerateAsync(
        Guid organizationId,
        Guid sittingId,
        int count,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The candidateId picks one candidate within the given sitting, here and in RemoveAsync.
    /// </summary>
    Task<Result<AssessCandidateListDto>> UpdateAsync(
        Guid organizationId,
        Guid sittingId,
        Guid candidateId,
        UpdateAssessCandidateRequest request,
        CancellationToken cancellationToken = default);

    Task<Result<AssessCandidateListDto>> RemoveAsync(
        Guid organizationId,
        Guid sittingId,
        Guid candidateId,
        CancellationToken cancellationToken = default);
}
