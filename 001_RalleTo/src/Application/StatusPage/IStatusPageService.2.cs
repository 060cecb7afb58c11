using RalleTo.Application.Common;

namespace RalleTo.Application.StatusPage;

/// <summary>
/// Admin management of status components and incidents, the public status view and user
/// subscriptions.
/// </summary>
public interface IStatusPageService
{
    // Components
    Task<IReadOnlyList<StatusComponentDto>> GetComponentsAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Lists worker names known to the service.
    /// </summary>
    Task<IReadOnlyList<string>> GetKnownWorkerNamesAsync(CancellationToken cancellationToken = default);
    Task<Result<StatusComponentDto>> CreateComponentAsync(UpsertStatusComponentDto dto, CancellationToken cancellationToken = default);
    Task<Result<StatusComponentDto>> UpdateComponentAsync(Guid id, UpsertStatusComponentDto dto, CancellationToken cancellationToken = default);
    Task DeleteComponentAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// The platform admin id is passed with a manual override; ClearManualOverrideAsync removes it.
    /// </summary>
    Task<Result<StatusComponentDto>> SetManualOverrideAsync(Guid componentId, SetManualOverrideDto dto, Guid platformAdminId, CancellationToken cancellationToken = default);
    Task<Result<StatusComponentDto>> ClearManualOverrideAsync(Guid componentId, CancellationToken cancellationToken = default);

    // Incidents (admin)
    Task<PagedResult<StatusIncidentDto>> GetIncidentsAsync(bool includeResolved, int page, int pageSize, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns null when no incident has the given id.
    /// </summary>
    Task<StatusIncidentDto?> GetIncidentAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Opening an incident and posting an update both take the acting platform admin id.
    /// </summary>
    Task<Result<StatusIncidentDto>> OpenIncidentAsync(OpenIncidentDto dto, Guid platformAdminId, CancellationToken cancellationToken = default);
    Task<Result<StatusIncidentDto>> PostIncidentUpdateAsync(Guid incidentId, PostIncidentUpdateDto dto, Guid platformAdminId, CancellationToken cancellationToken = default);

    // Public
    Task<PublicStatusDto> GetPublicStatusAsync(CancellationToken cancellationToken = default);

    // Subscriptions
    Task<bool> IsSubscribedAsync(Guid schoolUserId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Subscribe and unsubscribe work per school user id.
    /// </summary>
    Task SubscribeAsync(Guid schoolUserId, CancellationToken cancellationToken = default);
    Task UnsubscribeAsync(Guid schoolUserId, CancellationToken cancellationToken = default);
}
