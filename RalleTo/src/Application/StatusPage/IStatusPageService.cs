/*
 * Declares the contract for a status page: admins manage components with optional time-limited
 * manual status overrides and handle incidents, the public reads a status summary, and school
 * users toggle subscriptions. Operations that can fail return Result wrappers, while delete and
 * subscribe calls return plain Tasks.
 */
using RalleTo.Domain.Enums;
using RalleTo.Application.Common;

namespace RalleTo.Application.StatusPage;

/// <summary>
/// Carries the computed status with its update time, the optional manual override with its expiry,
/// and a separate EffectiveStatus; the record itself derives none of these from the others.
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

/// <summary>
/// Shared by create and update. IsActive defaults to true, so a request that omits it describes an
/// active component, and Name defaults to an empty string rather than null.
/// </summary>
public record UpsertStatusComponentDto
{
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
    public int DisplayOrder { get; init; }
    public bool IsActive { get; init; } = true;
    public string? ComputedStatusKey { get; init; }
    public int? StaleAfterMinutes { get; init; }
}

public record SetManualOverrideDto
{
    public StatusComponentStatus Status { get; init; }
    /// <summary>
    /// ExpiresAt is required, so every override built from this DTO must state an expiry; Status is
    /// not required and falls back to the enum's default value if omitted.
    /// </summary>
    public required DateTimeOffset ExpiresAt { get; init; }
}

public interface IStatusPageService
{
    // Components
    Task<IReadOnlyList<StatusComponentDto>> GetComponentsAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<string>> GetKnownWorkerNamesAsync(CancellationToken cancellationToken = default);
    Task<Result<StatusComponentDto>> CreateComponentAsync(UpsertStatusComponentDto dto, CancellationToken cancellationToken = default);
    Task<Result<StatusComponentDto>> UpdateComponentAsync(Guid id, UpsertStatusComponentDto dto, CancellationToken cancellationToken = default);
    Task DeleteComponentAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// The acting admin's id is passed beside the DTO rather than inside it.
    /// </summary>
    Task<Result<StatusComponentDto>> SetManualOverrideAsync(Guid componentId, SetManualOverrideDto dto, Guid platformAdminId, CancellationToken cancellationToken = default);
    Task<Result<StatusComponentDto>> ClearManualOverrideAsync(Guid componentId, CancellationToken cancellationToken = default);

    // Incidents (admin)
    Task<PagedResult<StatusIncidentDto>> GetIncidentsAsync(bool includeResolved, int page, int pageSize, CancellationToken cancellationToken = default);
    Task<StatusIncidentDto?> GetIncidentAsync(Guid id, CancellationToken cancellationToken = default);
    Task<Result<StatusIncidentDto>> OpenIncidentAsync(OpenIncidentDto dto, Guid platformAdminId, CancellationToken cancellationToken = default);
    Task<Result<StatusIncidentDto>> PostIncidentUpdateAsync(Guid incidentId, PostIncidentUpdateDto dto, Guid platformAdminId, CancellationToken cancellationToken = default);

    // Public
    Task<PublicStatusDto> GetPublicStatusAsync(CancellationToken cancellationToken = default);

    // Subscriptions
    Task<bool> IsSubscribedAsync(Guid schoolUserId, CancellationToken cancellationToken = default);
    Task SubscribeAsync(Guid schoolUserId, CancellationToken cancellationToken = default);
    Task UnsubscribeAsync(Guid schoolUserId, CancellationToken cancellationToken = default);
}
