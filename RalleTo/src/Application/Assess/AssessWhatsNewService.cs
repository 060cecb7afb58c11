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

/// <summary>The feature keys to record as seen; "intro" is the welcome intro.</summary>
public sealed record MarkFeaturesSeenRequest(IReadOnlyList<string> Keys);

public sealed class AssessWhatsNewService : IAssessWhatsNewService
{
    /// <summary>The key under which the welcome intro is recorded.</summary>
    private const string IntroKey = "intro";

    private const int MaxKeyLength = 60;

    private readonly IApplicationDbContext _db;

    public AssessWhatsNewService(IApplicationDbContext db) => _db = db;

    public async Task<AssessWhatsNewStateDto> StateAsync(Guid userId, CancellationToken cancellationToken = default)
    {
        var seen = await _db.AssessFeatureSeen.AsNoTracking()
            .Where(f => f.UserId == userId)
            .OrderBy(f => f.SeenAt)
            .ToListAsync(cancellationToken);
        var intro = seen.FirstOrDefault(f => f.FeatureKey == IntroKey);
        return new AssessWhatsNewStateDto(
            intro is not null,
            intro?.SeenAt.UtcDateTime,
            seen.Where(f => f.FeatureKey != IntroKey).Select(f => new AssessSeenFeatureDto(f.FeatureKey, f.SeenAt.UtcDateTime)).ToList());
    }

    public async Task<Result> MarkSeenAsync(Guid userId, MarkFeaturesSeenRequest request, CancellationToken cancellationToken = default)
    {
        var keys = (request?.Keys ?? []).Select(k => (k ?? string.Empty).Trim().ToLowerInvariant()).Distinct().ToList();
        if (keys.Count == 0 || keys.Count > 50 || keys.Any(k => k.Length == 0 || k.Length > MaxKeyLength))
            return Result.Failure($"Send between 1 and 50 feature keys of at most {MaxKeyLength} characters.");

        // A key seen before keeps its first date.
        var known = await _db.AssessFeatureSeen
            .Where(f => f.UserId == userId && keys.Contains(f.FeatureKey))
            .Select(f => f.FeatureKey)
            .ToListAsync(cancellationToken);
        foreach (var key in keys.Except(known))
            _db.AssessFeatureSeen.Add(new AssessFeatureSeen { UserId = userId, FeatureKey = key });
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
