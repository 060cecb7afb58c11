using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace RalleTo.Application.Assess;

/// <summary>A feature a user has seen a preview of, keyed by a stable code.</summary>
public sealed record AssessSeenFeatureDto(string Key, DateTime At);

/// <summary>A user's "what's new" registry.</summary>
public sealed record AssessWhatsNewStateDto(
    bool HasSeenIntro,
    DateTime? IntroAt,
    IReadOnlyList<AssessSeenFeatureDto> Features);

/// <summary>Per-user "what's new" dismissals: the welcome intro and per-feature
/// previews.</summary>
public interface IAssessWhatsNewService
{
    /// <summary>
    /// Returns the user's intro state and the feature keys they have seen.
    /// </summary>
    Task<AssessWhatsNewStateDto> StateAsync(Guid userId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Records one or more feature keys as seen.
    /// </summary>
    Task<Result> MarkSeenAsync(Guid userId, MarkFeaturesSeenRequest request,
        CancellationToken cancellationToken = default);
}
