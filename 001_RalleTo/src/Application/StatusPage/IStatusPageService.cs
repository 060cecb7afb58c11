using RalleTo.Domain.Enums;

namespace RalleTo.Application.StatusPage;

/// <summary>
/// EffectiveStatus is carried alongside the computed status and the manual override.
/// </summary>
public record StatusComponentDto(
    Guid Id,
    string Name,
    string? Description,
    int DisplayOrder,
    bool IsActive,
    string? ComputedStatusKey,
    int? StaleAfterMinutes,
    StatusComponentStatus ComputedStatus,
    DateTimeOffset? ComputedStatusUpdatedAt,
    StatusComponentStatus? ManualStatusOverride,
    DateTimeOffset? ManualOverrideExpiresAt,
    StatusComponentStatus EffectiveStatus);

public record UpsertStatusComponentDto
{
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
    public int DisplayOrder { get; init; }
    /// <summary>
    /// New components are active unless the caller sets this to false.
    /// </summary>
    public bool IsActive { get; init; } = true;
    public string? ComputedStatusKey { get; init; }
    public int? StaleAfterMinutes { get; init; }
}

public record SetManualOverrideDto
{
    public StatusComponentStatus Status { get; init; }
    /// <summary>
    /// Being required, every override must be given an expiry time when it is created.
    /// </summary>
    public required DateTimeOffset ExpiresAt { get; init; }
}
