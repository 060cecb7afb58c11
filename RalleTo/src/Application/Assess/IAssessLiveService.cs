using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

/// <summary>The supervision refresh: the attempts currently being taken in a sitting.</summary>
public interface IAssessLiveService
{
    /// <summary>
    /// Scoped to one sitting in the organisation.
    /// </summary>
    Task<AssessLiveDto> LiveAsync(
        Guid organizationId,
        Guid sittingId,
        CancellationToken cancellationToken = default);

    /// <summary>Gives one attempt more time.</summary>
    Task<Result<DateTimeOffset>> ExtendAsync(
        Guid organizationId,
        Guid sittingId,
        Guid attemptId,
        ExtendAttemptRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>Ends an attempt on the organisation's say-so.</summary>
    Task<Result> SubmitAsync(
        Guid organizationId,
        Guid sittingId,
        Guid attemptId,
        CancellationToken cancellationToken = default);
}
